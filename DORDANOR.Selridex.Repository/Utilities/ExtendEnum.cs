/*
 * Converts text to enum values, either throwing on bad input or falling back to a caller-supplied
 * default.
 */
using System;

namespace DORDANOR.Selridex.Repository.Utilities
{
    public static class ExtendEnum
    {
        public static T ParseEnum<T>(string value)
        {
            // Matching ignores case; null, empty or unmatched text throws instead of returning a
            // default.
            return (T) System.Enum.Parse(typeof(T), value, true);
        }

        /// <summary>
        /// Returns defaultValue for null, empty or unrecognised text; matching ignores case.
        /// </summary>
        public static T ToEnum<T>(this String value, T defaultValue)
            where T : struct
        {
            if (string.IsNullOrEmpty(value))
            {
                return defaultValue;
            }
            T result;
            // TryParse also accepts numeric text, so "7" yields the value 7 even when no member
            // has it.
            return System.Enum.TryParse(value, true, out result) ? result : defaultValue;
        }
    }
}
