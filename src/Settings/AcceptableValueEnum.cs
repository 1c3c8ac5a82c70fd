/*
 * Constrains a BepInEx config value to an explicit list of allowed values, used both to validate
 * settings and to describe them in the config file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;

namespace ShrineBag.Settings;

internal sealed class AcceptableValueEnum<TValue> : AcceptableValueBase where TValue : IComparable
{
    public IReadOnlyList<TValue> AcceptableValues { get; }

    /// <summary>
    /// Null and empty lists are rejected because Clamp falls back to the first entry.
    /// </summary>
    public AcceptableValueEnum(params TValue[] acceptableValues) : base(typeof(TValue))
    {
        if (acceptableValues == null)
        {
            throw new ArgumentNullException(nameof(acceptableValues));
        }
        if (acceptableValues.Length == 0)
        {
            throw new ArgumentException("At least one acceptable value is needed.", nameof(acceptableValues));
        }

        AcceptableValues = acceptableValues;
    }

    public override object Clamp(object value)
    {
        // Any invalid value, including null or one of another type, becomes the first listed
        // value; with (A, B), C clamps to A.
        return IsValid(value) ? value : AcceptableValues[0];
    }

    public override bool IsValid(object value)
    {
        if (value is TValue enumValue)
        {
            return AcceptableValues.Contains(enumValue);
        }

        return false;
    }

    public override string ToDescriptionString() => $"# Acceptable values: {string.Join(", ", AcceptableValues.Select(x => x.ToString()).ToArray())}";
}
