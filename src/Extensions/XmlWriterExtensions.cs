/*
 * Writes booleans and doubles as XML text through XmlConvert, which does not depend on culture, so
 * the invariant-culture readers in XElementExtensions can parse them back.
 */
using System.Xml;

namespace Brimeto.Ag.FarmModel.Extensions
{
    internal static class XmlWriterExtensions
    {
        /// <summary>
        /// XmlConvert writes lower-case "true" or "false", and bool.TryParse in the readers accepts
        /// either.
        /// </summary>
        public static void WriteAttributeBoolean(this XmlWriter writer, string name, bool value) =>
            writer.WriteAttributeString(name, XmlConvert.ToString(value));

        public static void WriteElementBoolean(this XmlWriter writer, string name, bool value) =>
            writer.WriteElementString(name, XmlConvert.ToString(value));

        /// <summary>
        /// The text always uses a point for decimals, so 1.5 is written as "1.5" whatever the
        /// current culture.
        /// </summary>
        public static void WriteElementDouble(this XmlWriter writer, string name, double value) =>
            writer.WriteElementString(name, XmlConvert.ToString(value));

        /// <summary>
        /// Writes nothing when value is null.
        /// </summary>
        public static void WriteElementNullableDouble(this XmlWriter writer, string name, double? value)
        {
            // Leaving the element out, rather than writing empty text, lets NullableDoubleElement
            // read null back.
            if (value.HasValue)
                writer.WriteElementDouble(name, value.Value);
        }
    }
}
