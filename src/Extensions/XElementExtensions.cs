/*
 * Reads typed values from XML elements and attributes, and finds or creates elements without
 * overwriting what is already there. Each reader goes through StringElement or StringAttribute and
 * then a parser, so an absent node and unparsable text give the same null or default. The writers
 * find or create a child, by name or by its uuid attribute, and set values only where none exist,
 * so a document kept from reading can be filled in without losing its content. Property lookups on
 * both sides share FindProperty over properties/property elements.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Brimeto.Ag.FarmModel.Extensions
{
    /// <summary>
    /// Readers give null or the default when the element or attribute is absent or does not parse;
    /// numbers are read with the invariant culture.
    /// </summary>
    internal static class XElementExtensions
    {
        #region Readers

        /// <summary>
        /// Value joins all text inside the child; a missing child gives null.
        /// </summary>
        public static string StringElement(this XElement element, string name) => element.Element(name)?.Value;

        public static string StringAttribute(this XElement element, string name) => element.Attribute(name)?.Value;

        public static bool BoolElement(this XElement element, string name) => element.StringElement(name).ToBool();

        /// <summary>
        /// Unlike BoolElement, an absent or unparsable attribute gives defaultValue instead of
        /// false.
        /// </summary>
        public static bool BoolAttribute(this XElement element, string name, bool defaultValue = false) =>
            bool.TryParse(element.StringAttribute(name), out var result) ? result : defaultValue;

        /// <summary>
        /// A missing element and a stored 0 both give 0 here; NullableDoubleElement tells them
        /// apart.
        /// </summary>
        public static double DoubleElement(this XElement element, string name) => element.NullableDoubleElement(name) ?? 0;

        public static double? NullableDoubleElement(this XElement element, string name) => ToNullableDouble(element.StringElement(name));

        /// <summary>
        /// Reads element/child/grandchild; for example
        /// &lt;child&gt;&lt;grandchild&gt;1.5&lt;/grandchild&gt;&lt;/child&gt; gives 1.5, and a
        /// missing child gives 0.
        /// </summary>
        public static double DoubleChildElement(this XElement element, string child, string grandchild) =>
            ToNullableDouble(element.Element(child)?.StringElement(grandchild)) ?? 0;

        /// <summary>
        /// Missing or bad text gives default(DateTime), that is DateTime.MinValue.
        /// </summary>
        public static DateTime DateTimeElement(this XElement element, string name) => element.StringElement(name).ToDateTime();

        public static DateTime? NullableDateTimeElement(this XElement element, string name) => element.StringElement(name).ToNullableDateTime();

        public static DateTime? NullableDateTimeAttribute(this XElement element, string name) => element.StringAttribute(name).ToNullableDateTime();

        public static Guid? GuidAttribute(this XElement element, string name) => element.StringAttribute(name).ToGuid();

        public static Guid? NullableGuidElement(this XElement element, string name) => element.StringElement(name).ToGuid();

        /// <summary>
        /// The member named by the element's text, or numbered by it, in any case.
        /// </summary>
        public static T EnumElement<T>(this XElement element, string name, T defaultValue = default) where T : struct, Enum =>
            Enum.TryParse(element.StringElement(name), true, out T result) ? result : defaultValue;

        /// <summary>
        /// Reads properties/property[@name=name], converted to T.
        /// </summary>
        public static bool TryGetPropertyValue<T>(this XElement element, string name, out T value)
        {
            // When there is no properties element, FindProperty receives null and returns null, so
            // the method returns false.
            var property = FindProperty(element.Element("properties"), name);
            if (property != null)
                return PropertyExtensions.TryConvert(property.Value, out value);
            value = default;
            return false;
        }

        public static T GetPropertyValue<T>(this XElement element, string name)
        {
            // The bool result is ignored: when the property is missing or does not convert, value
            // is left at default(T).
            element.TryGetPropertyValue(name, out T value);
            return value;
        }

        #endregion Readers

        #region Writers

        public static XElement GetOrCreateElement(this XElement element, string name)
        {
            var child = element.Element(name);
            if (child == null)
                element.Add(child = new XElement(name));
            return child;
        }

        /// <summary>
        /// The child of that name whose uuid attribute is uuid, else a new one.
        /// </summary>
        public static XElement GetElementByUuid(this XElement element, string name, Guid uuid)
        {
            // A child with no uuid attribute or an unparsable one gives null, which never equals
            // uuid, so it is never matched.
            var child = element.Elements(name).FirstOrDefault(o => o.GuidAttribute("uuid") == uuid);
            if (child == null)
                element.Add(child = new XElement(name, new XAttribute("uuid", uuid)));
            return child;
        }

        public static void SetElementValueIfNotExists(this XElement element, string name, object value)
        {
            // An existing element is kept even when its text is empty.
            if (element.Element(name) == null)
                element.SetElementValue(name, value);
        }

        public static void SetAttributeValueIfNotExists(this XElement element, string name, object value)
        {
            if (element.Attribute(name) == null)
                element.SetAttributeValue(name, value);
        }

        /// <summary>
        /// Adds &lt;property name="…"&gt;value&lt;/property&gt; to a properties element that has
        /// none of that name.
        /// </summary>
        public static void SetPropertyValueIfNotExists(this XElement properties, string name, object value)
        {
            // Duplicates are avoided by name only; a property that already exists keeps its old
            // value.
            if (FindProperty(properties, name) == null)
                properties.Add(new XElement("property", new XAttribute("name", name), value));
        }

        #endregion Writers

        /// <summary>
        /// The name match is exact and case-sensitive, and the first match wins when names repeat.
        /// </summary>
        private static XElement FindProperty(XElement properties, string name) =>
            properties?.Elements("property").FirstOrDefault(o => o.Attribute("name")?.Value == name);

        /// <summary>
        /// NumberStyles.Float allows a sign, a decimal point, an exponent and surrounding spaces
        /// but no thousands separators, so "1.5e3" gives 1500 and "1,5" gives null.
        /// </summary>
        private static double? ToNullableDouble(string value) =>
            double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var result) ? result : (double?)null;
    }
}
