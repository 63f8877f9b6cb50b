/*
 * Opens a zip archive, reads its plain manifest.xml for a uuid, an iv and a list of entry names,
 * then decrypts and parses the entry whose name starts with the uuid as the main XML document. The
 * key is derived from the uuid through Helper.GetKey, and both key and iv are kept so OpenEntryXML
 * can decrypt other entries later, such as those returned by GetSupplementEntries. The archive
 * stays open for the object's lifetime and is released by Dispose, so entries can only be opened
 * before disposal.
 */
namespace Brimeto.Ag.FarmModel.TMX
{
    using System;
    using System.Collections.Generic;
    using System.IO.Compression;
    using System.Linq;
    using System.Xml.Linq;

    internal class TMXManifest : IDisposable
    {
        public TMXManifest(string filename)
        {
            this._archive = ZipFile.OpenRead(filename);

            // The archive is closed again when the constructor throws, since no caller gets it to
            // dispose.
            try
            {
                XDocument doc;
                // Single throws when manifest.xml is absent or appears more than once, and the
                // catch below then closes the archive.
                using (var stream = this._archive.Entries.Single(o => o.FullName == "manifest.xml").Open())
                    doc = XDocument.Load(stream);
                if (doc.Root == null)
                {
                    throw new Exception("Manifest missing root element");
                }

                var uuidElement = doc.Root.Element("uuid");
                if (uuidElement == null)
                {
                    throw new Exception("Manifest missing uuid element");
                }

                // The uuid is lowercased so the prefix test in IsUuidEntry matches the entry
                // names, which are lowercased too.
                this._uuid = uuidElement.Value.ToLowerInvariant();
                this._key = Helper.GetKey(Guid.Parse(this._uuid));
                this._iv = Helper.HexStringToBytes(doc.Descendants("iv").Single().Value);
                // This is a deferred query over the manifest document, so it is re-evaluated each
                // time the entries are enumerated.
                this._entries = doc.Descendants("entry").Select(o => o.Value.ToLowerInvariant());

                this.Document = this.OpenUuidEntry();
                this.DocumentRoot = this.Document.Root;
                if (this.DocumentRoot == null)
                {
                    throw new Exception("Document missing root element");
                }
            }
            catch
            {
                this._archive.Dispose();
                throw;
            }
        }

        public void Dispose() => this._archive?.Dispose();

        public XDocument Document { get; }

        public XElement DocumentRoot { get; }

        private bool IsUuidEntry(string entry) => entry.StartsWith(this._uuid);

        public IEnumerable<string> GetSupplementEntries() => this._entries.Where(o => !this.IsUuidEntry(o));

        /// <summary>
        /// When several listed entries start with the uuid, only the first in manifest order is
        /// opened.
        /// </summary>
        private XDocument OpenUuidEntry() => this.OpenEntryXML(this._entries.FirstOrDefault(this.IsUuidEntry));

        public XDocument OpenEntryXML(string name)
        {
            // The name match ignores case, so the lowercased manifest names still find archive
            // entries stored in any casing.
            var entry = this._archive.Entries.FirstOrDefault(o => string.Equals(o.FullName, name, StringComparison.OrdinalIgnoreCase));
            if (entry == null)
            {
                // A missing entry gives null rather than an exception, so callers must check the
                // result.
                return null;
            }

            using (var stream = entry.Open())
            using (var decryptStream = Helper.Decrypt(stream, this._key, this._iv))
            {
                return XDocument.Load(decryptStream);
            }
        }

        private readonly ZipArchive _archive;

        private readonly string _uuid;

        private readonly byte[] _key;

        private readonly byte[] _iv;

        private readonly IEnumerable<string> _entries;
    }
}
