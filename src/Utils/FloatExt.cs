/*
 * Checks whether two floats are equal or differ by at most tolerance.
 */
using System;

namespace ShrineBag.Utils
{
    internal static class FloatExt
    {
        public static bool AboutEquals(this float self, float other, float tolerance = 1e-06f)
            => self == other || Math.Abs(self - other) <= tolerance;
    }
}
