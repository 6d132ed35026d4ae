/*
 * Adds a generic Clamp extension that limits any IComparable value to the range from min to max.
 */
using System;

namespace uVisStudio.VisDatamap
{
    /// <summary>
    /// https://stackoverflow.com/questions/3176602/how-to-force-a-number-to-be-in-a-range-in-c
    /// </summary>
    static class Extensions
    {
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            // min is tested first, so when min exceeds max, a value below min returns min;
            // 5.Clamp(0, 3) returns 3.
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }
    }
}
