/*
 * Test helper that writes and reads cards on disk. Each test gets its own folder under a shared
 * root. Cards are written with TMXWriter and read back through TMXReader, and WriteArchive can
 * also hand-build a single item archive. WriteAndRead chains NewFolder, WriteFiles and Read, so a
 * round-trip test needs only a Summary and, if wanted, a configured writer.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Xml.Linq;
using Brimeto.Ag.FarmModel.Extensions;
using Brimeto.Ag.FarmModel.Spatial;
using Brimeto.Ag.FarmModel.TMX;

namespace Brimeto.Ag.FarmModel.Tests
{
    /// <summary>
    /// Builds and reads cards in temporary folders.
    /// </summary>
    internal static class Card
    {
        /// <summary>
        /// Under the build output, cleared when a test run starts.
        /// </summary>
        private static readonly string Root = Path.Combine(AppContext.BaseDirectory, "cards");

        /// <summary>
        /// Runs once per process, before Card is first used, so leftovers of earlier runs are
        /// removed while folders made earlier in the same run survive.
        /// </summary>
        static Card()
        {
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
        }

        public static string NewFolder()
        {
            // The N format gives 32 hex digits without hyphens, so each call yields a fresh folder
            // and tests never share files.
            var path = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// An item archive built with the writer's own archive extensions; each supplement is a
        /// further entry of the manifest.
        /// </summary>
        public static void WriteArchive(string path, Guid uuid, XElement document, params XElement[] supplements)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // One random 16-byte iv serves every entry of the archive, which is why the manifest
            // holds a single iv.
            var iv = RandomNumberGenerator.GetBytes(16);
            var documents = new[] { document }.Concat(supplements).ToArray();
            // The main document is named after the uuid and supplements by their position; for
            // example, two supplements give session1 and session2.
            var entries = documents.Select((_, i) => i == 0 ? $"{uuid}.xml.gz.enc" : $"session{i}.xml.gz.enc").ToArray();
            using (var archive = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                archive.AddXmlEntry("manifest.xml", w => new XElement("manifest",
                    new XElement("uuid", uuid),
                    new XElement("key", new XElement("version", 0), new XElement("iv", Helper.ByteArrayToString(iv))),
                    new XElement("entries", entries.Select(o => new XElement("entry", o)))).WriteTo(w));
                // Documents and entry names line up by index, so document i is stored under entry
                // name i.
                for (var i = 0; i < documents.Length; i++)
                    archive.AddGzEncXmlEntry(entries[i], Helper.GetKey(uuid), iv, documents[i].WriteTo);
            }
        }

        public static Summary Read(string folder)
        {
            var summary = new Summary();
            new TMXReader().ValidateFolder(folder).ReadFiles(summary);
            return summary;
        }

        public static Summary WriteAndRead(Summary summary, TMXWriter writer = null)
        {
            var folder = NewFolder();
            (writer ?? new TMXWriter()).WriteFiles(summary, folder);
            return Read(folder);
        }

        public static Polygon Square(double x, double y, double size) => new Polygon
        {
            new Line { new Point(x, y), new Point(x + size, y), new Point(x + size, y + size), new Point(x, y + size), new Point(x, y) }
        };

        public static XElement Property(string name, object value) => new XElement("property", new XAttribute("name", name), value);
    }
}
