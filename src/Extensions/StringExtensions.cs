/*
 * Parses strings for the XML readers. Each helper returns null, false or the default value instead
 * of throwing when the text is null or does not parse.
 */
using System;
using System.Globalization;

namespace Brimeto.Ag.FarmModel.Extensions
{
    internal static class StringExtensions
    {
        public static Guid? ToGuid(this string value) => Guid.TryParse(value, out var guid) ? guid : (Guid?)null;

        /// <summary>
        /// Read as UTC with the invariant culture; the default DateTime when null or bad.
        /// </summary>
        public static DateTime ToDateTime(this string value) => value.ToNullableDateTime() ?? default;

        /// <summary>
        /// Only text that bool.TryParse reads as true gives true; "false", bad text and null all
        /// give false.
        /// </summary>
        public static bool ToBool(this string value) => bool.TryParse(value, out var result) && result;

        /// <summary>
        /// AssumeUniversal takes text without an offset as UTC, and AdjustToUniversal converts text
        /// with an offset to UTC, so a time given at +02:00 comes back two hours earlier.
        /// </summary>
        internal static DateTime? ToNullableDateTime(this string value) =>
            DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var result)
                ? result
                : (DateTime?)null;
    }
}
