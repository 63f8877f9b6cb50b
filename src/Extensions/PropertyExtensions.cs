using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Brimeto.Ag.FarmModel.Extensions
{
    /// <summary>
    /// The property lists of model items, and what the readers keep in them for the writer.
    /// </summary>
    internal static class PropertyExtensions
    {
        /// <summary>
        /// The key of the compressed document a reader keeps and TMXWriter starts from.
        /// </summary>
        public const string RawFileKey = "tmx_xml_rawFile";

        public static void Add(this List<KeyValuePair<string, object>> properties, string key, object value) =>
            properties.Add(new KeyValuePair<string, object>(key, value));

        /// <summary>
        /// The first value under key, converted to T: a stored string or number becomes a number,
        /// and an enum is taken from its name.
        /// </summary>
        public static bool TryGetValue<T>(this List<KeyValuePair<string, object>> properties, string key, out T value)
        {
            var pair = properties.FirstOrDefault(o => o.Key == key);
            if (pair.Key != null)
                return TryConvert(pair.Value, out value);
            value = default;
            return false;
        }

        public static T GetValue<T>(this List<KeyValuePair<string, object>> properties, string key, T defaultValue) =>
            properties.TryGetValue(key, out T value) ? value : defaultValue;

        /// <summary>
        /// Keeps the named property of node under key, when node has it.
        /// </summary>
        public static void AddProperty<T>(this BaseObject item, XElement node, string key, string propertyName)
        {
            if (node.TryGetPropertyValue(propertyName, out T value))
                item.Properties.Add(key, value);
        }

        /// <summary>
        /// Keeps the document the item was read from, compressed, under the one key TMXWriter
        /// reads, whatever the file's name.
        /// </summary>
        public static void AddRawFileProperty(this BaseObject item, string name, XDocument document) =>
            item.Properties.Add(RawFileKey, document.CompressedBytes());

        /// <summary>
        /// The document as gzip-compressed bytes.
        /// </summary>
        public static byte[] CompressedBytes(this XDocument document)
        {
            var memory = new MemoryStream();
            using (var gzip = new GZipStream(memory, CompressionLevel.Optimal))
                document.Save(gzip);
            return memory.ToArray();
        }

        internal static bool TryConvert<T>(object stored, out T value)
        {
            value = default;
            if (stored == null)
                return false;
            try
            {
                if (stored is T typed)
                    value = typed;
                else if (typeof(T).IsEnum)
                    value = (T)Enum.Parse(typeof(T), stored.ToString(), true);
                else
                    value = (T)Convert.ChangeType(stored, typeof(T), CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                return false;
            }
        }
    }
}
