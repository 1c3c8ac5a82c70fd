using System;

namespace ShrineBag.Utils;

internal static class FloatExt
{
    /// <summary>
    /// Checking exact equality first also treats equal infinities as equal.
    /// </summary>
    public static bool AboutEquals(this float self, float other, float tolerance = 1e-6f) => self == other || Math.Abs(self - other) <= tolerance;
}
