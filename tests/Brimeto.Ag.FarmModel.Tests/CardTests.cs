/*
 * Tests of the card format as a whole: the folder manifest TMXWriter writes, the encrypted item
 * archive layout, the plain XML written under the TAM context, and TMXReader skipping broken
 * archives while still reading the rest. Each test writes into its own folder from Card.NewFolder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Brimeto.Ag.FarmModel.TMX;
using Xunit;

namespace Brimeto.Ag.FarmModel.Tests
{
    public class CardTests
    {
        [Fact]
        public void WriteFiles_WritesFolderManifest_AndReadFilesLogsWhatTheSummaryHolds()
        {
            var folder = Card.NewFolder();
            var source = new Source { Guid = Guid.NewGuid(), FileName = "Spring", DisplayType = "Display", SerialNumber = "S-1" };
            var summary = new Summary { Source = source };
            summary.Operators.Add(new Operator(Guid.NewGuid().ToString()) { Name = "Ann" });
            summary.Products.Add(new Water(Guid.NewGuid().ToString()) { Name = "Rinse", Form = ProductForm.Liquid });

            new TMXWriter().WriteFiles(summary, folder);

            // WriteFiles puts the card in an AgData subfolder of the folder it is given, and the
            // manifest there takes its name, uuid, product and serial from the Summary's Source.
            var manifest = XDocument.Load(Path.Combine(folder, "AgData", "manifest.xml")).Root;
            Assert.Equal("Spring", manifest.Element("name").Value);
            Assert.Equal(source.Guid.ToString(), manifest.Element("uuid").Value);
            Assert.Equal("Display", manifest.Element("source").Element("product").Value);
            Assert.Equal("S-1", manifest.Element("source").Element("serial").Value);
            Assert.Equal(16, Helper.HexStringToBytes(manifest.Element("key").Element("iv").Value).Length);
            // Only the first entry is checked; it is named after Source.Guid with the .xml.gz.enc
            // ending.
            Assert.Equal($"{source.Guid}.xml.gz.enc", manifest.Element("entries").Element("entry").Value);

            // The card is found from its parent folder and from the AgData folder itself.
            var agData = Path.Combine(folder, "AgData");
            Assert.Equal(agData, new TMXReader().ValidateFolder(folder).Folder);
            var read = new Summary();
            Assert.True(new TMXReader().ValidateFolder(agData).ReadFiles(read));

            Assert.Equal("Ann", Assert.Single(read.Operators).Name);
            // FinalizeSummary's message must be the only log entry, so any error logged while
            // reading would fail here.
            var log = Assert.Single(read.LogMessages);
            Assert.Equal(StatusCode.Success, log.StatusCode);
            // The text must match exactly: one product from the Water item, one operator and zero
            // of everything else. Rewording FinalizeSummary breaks this line.
            Assert.Equal("Read 0 fields, 1 products, 0 vehicles, 0 implements, 1 operators and 0 tasks", log.Message);
        }

        [Fact]
        public void ItemArchive_IsTheCardFormat_AndOpensWithTheManifest()
        {
            var folder = Card.NewFolder();
            var id = Guid.NewGuid();
            var summary = new Summary();
            summary.Operators.Add(new Operator(id.ToString()) { Name = "Ann" });
            new TMXWriter().WriteFiles(summary, folder);
            // Operator archives go under Users and are named after the operator's Name, not its
            // key.
            var path = Path.Combine(folder, "AgData", "Users", "Ann.agu");

            // Opened by hand, as the format says: the key is the SHA-256 of the uuid's text.
            using (var zip = ZipFile.OpenRead(path))
            {
                var manifest = XDocument.Load(zip.GetEntry("manifest.xml").Open()).Root;
                Assert.Equal(id.ToString(), manifest.Element("uuid").Value);
                // The entry was gzipped and then encrypted, so it is decrypted first and
                // decompressed second. The 32-byte key makes this AES-256 with the library's
                // default CBC mode and PKCS7 padding.
                using (var aes = Aes.Create())
                using (var entry = zip.GetEntry($"{id}.xml.gz.enc").Open())
                using (var plain = new CryptoStream(entry, aes.CreateDecryptor(SHA256.HashData(Encoding.UTF8.GetBytes(id.ToString())),
                           Convert.FromHexString(manifest.Element("key").Element("iv").Value)), CryptoStreamMode.Read))
                using (var xml = new GZipStream(plain, CompressionMode.Decompress))
                    Assert.Equal("Ann", XDocument.Load(xml).Root.Element("name").Value);
            }

            // The project's own TMXManifest must see the same archive: a user_profile root
            // carrying the operator's uuid and no supplement entries.
            using (var opened = new TMXManifest(path))
            {
                Assert.Equal("user_profile", opened.DocumentRoot.Name.LocalName);
                Assert.Equal(id.ToString(), opened.DocumentRoot.Attribute("uuid").Value);
                Assert.Empty(opened.GetSupplementEntries());
            }
        }

        [Fact]
        public void TamContext_WritesPlainXmlWithoutByteOrderMark()
        {
            var folder = Card.NewFolder();
            var id = Guid.NewGuid();
            var summary = new Summary();
            summary.Products.Add(new Fertilizer(id.ToString()) { Name = "Urea", Units = Units.Kilograms });

            new TMXWriter { Context = "TAM" }.WriteFiles(summary, folder);

            // Material files are named after the product's key, unlike operator files.
            var bytes = File.ReadAllBytes(Path.Combine(folder, "AgData", "Materials", $"{id}.agm"));
            // A leading <?xml in the raw bytes rules out a UTF-8 byte order mark, and also a zip
            // archive, whose data would start differently.
            Assert.Equal("<?xml", Encoding.ASCII.GetString(bytes, 0, 5));
            var root = XDocument.Parse(Encoding.UTF8.GetString(bytes)).Root;
            Assert.Equal("material", root.Name.LocalName);
            Assert.Equal("Urea", root.Element("name").Value);
        }

        [Fact]
        public void BrokenArchives_AreLeftOut_AndTheOtherFilesRead()
        {
            var folder = Card.NewFolder();
            var summary = new Summary();
            summary.Operators.Add(new Operator(Guid.NewGuid().ToString()) { Name = "Ann" });
            new TMXWriter().WriteFiles(summary, folder);
            var agData = Path.Combine(folder, "AgData");
            // Relies on WriteFiles having made the Fields and Materials folders even with no
            // fields or products, since File.Create makes no folders. This zip's manifest has no
            // uuid.
            using (var zip = new ZipArchive(File.Create(Path.Combine(agData, "Fields", "nouuid.agf")), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("manifest.xml").Open()))
                writer.Write("<manifest><key><iv>00</iv></key></manifest>");
            File.WriteAllText(Path.Combine(agData, "Materials", "notzip.agm"), "not a zip");

            var read = Card.Read(folder);

            // The good operator archive is still read, and neither broken file adds a field or a
            // product.
            Assert.Equal("Ann", Assert.Single(read.Operators).Name);
            Assert.Empty(read.Fields);
            Assert.Empty(read.Products);
        }
    }
}
