using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Brimeto.Ag.FarmModel.Extensions
{
    /// <summary>
    /// Writes the entries of a card's item archive as UTF-8 XML without a byte order mark.
    /// </summary>
    internal static class ArchiveExtensions
    {
        public static void AddXmlEntry(this ZipArchive archive, string name, Action<XmlWriter> writeContents)
        {
            using (var stream = archive.CreateEntry(name).Open())
                WriteXml(stream, writeContents);
        }

        /// <summary>
        /// The document gzip-compressed, then AES-256-CBC encrypted with PKCS7 padding.
        /// </summary>
        public static void AddGzEncXmlEntry(this ZipArchive archive, string name, byte[] key, byte[] iv, Action<XmlWriter> writeContents)
        {
            using (var aes = Aes.Create())
            using (var stream = archive.CreateEntry(name).Open())
            using (var encrypted = new CryptoStream(stream, aes.CreateEncryptor(key, iv), CryptoStreamMode.Write))
            using (var compressed = new GZipStream(encrypted, CompressionLevel.Optimal))
                WriteXml(compressed, writeContents);
        }

        private static void WriteXml(Stream stream, Action<XmlWriter> writeContents)
        {
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                writeContents(writer);
        }
    }
}
