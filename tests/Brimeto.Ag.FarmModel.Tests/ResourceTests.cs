/*
 * Builds AgData folders by hand from XML archives for vehicles, implements, users and materials,
 * then reads them with Card.Read. Each check runs on the first read and again after a
 * write-and-read round trip, so anything the reader fills must also survive the writer. Materials
 * are checked for product kind, crop, form, units and rate scaling. A corrupt material archive is
 * checked for the log entry and exception it produces. Item and WriteMaterial supply the XML shape
 * each archive uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Brimeto.Ag.FarmModel.Extensions;
using Brimeto.Ag.FarmModel.TMX;
using Xunit;

namespace Brimeto.Ag.FarmModel.Tests
{
    public class ResourceTests
    {
        /// <summary>
        /// Every archive root carries a uuid attribute and a name child; any further content goes
        /// after the name.
        /// </summary>
        private static XElement Item(string root, Guid id, string name, params object[] content) =>
            new XElement(root, new XAttribute("uuid", id), new XElement("name", name), content);

        /// <summary>
        /// Writes one material archive, named by a fresh id, under Materials. Its rate goes in
        /// rate_1 and twice that rate in maximum. Returns the path so a test can corrupt the file
        /// later.
        /// </summary>
        private static string WriteMaterial(string agData, string name, string type, string materialClass, string units, double rate)
        {
            var id = Guid.NewGuid();
            var path = Path.Combine(agData, "Materials", $"{id}.agm");
            Card.WriteArchive(path, id, Item("material", id, name,
                new XElement("units", units), new XElement("type", type), new XElement("class", materialClass),
                new XElement("target_rate", new XElement("rate_1", rate), new XElement("maximum", rate * 2))));
            return path;
        }

        [Fact]
        public void Resources_ReadFromACard_WriteBackAndReadAgain()
        {
            var agData = Path.Combine(Card.NewFolder(), "AgData");
            Guid vehicleId = Guid.NewGuid(), implementId = Guid.NewGuid();
            var vehicleProfiles = new[] { Guid.NewGuid(), Guid.NewGuid() };
            var implementProfiles = new[] { Guid.NewGuid(), Guid.NewGuid() };
            // Two profile archives per resource share one parentUuid, so the reader must group
            // them into a single vehicle and a single implement keyed by that parent id. The
            // implement widths are 12 and 18, and the overlaps 0.5 and 1.5.
            for (var i = 0; i < 2; i++)
            {
                Card.WriteArchive(Path.Combine(agData, "Vehicles", $"{vehicleProfiles[i]}.agv"), vehicleProfiles[i], Item("vehicle", vehicleProfiles[i], $"Sprayer {i}",
                    new XElement("parentUuid", vehicleId), new XElement("type", "SPRAYER"), new XElement("manufacturer", "Acme")));
                Card.WriteArchive(Path.Combine(agData, "Implements", $"{implementProfiles[i]}.agi"), implementProfiles[i], Item("implement", implementProfiles[i], $"Boom {i}",
                    new XElement("parentUuid", implementId), new XElement("width", 12 + i * 6), new XElement("overlap", 0.5 + i),
                    new XElement("operation_type", "SPRAYING")));
            }
            foreach (var name in new[] { "Ann", "Guest", "Bob" })
            {
                var id = Guid.NewGuid();
                // Bob is flagged deleted and Guest is not, yet the later asserts expect Ann alone
                // among the listed operators.
                Card.WriteArchive(Path.Combine(agData, "Users", $"{name}.agu"), id, Item("user_profile", id, name, new XAttribute("isDeleted", name == "Bob"),
                    new XElement("created", "2026-01-01T00:00:00Z"), new XElement("modified", "2026-03-01T00:00:00Z")));
            }
            // One water material, which must come back as a Water product on both passes.
            WriteMaterial(agData, "Rinse", "LIQUID", "WATER", "UNKNOWN", 10000);

            // The second pass writes the first result and reads it back, so each assert also holds
            // for the round trip.
            foreach (var read in new[] { Card.Read(agData), Card.WriteAndRead(Card.Read(agData)) })
            {
                var vehicle = Assert.Single(read.Vehicles);
                Assert.Equal(vehicleId.ToString(), vehicle.Key);
                Assert.Equal(VehicleType.Sprayer, vehicle.Type);
                Assert.Equal(vehicleProfiles.OrderBy(o => o), vehicle.Profiles.Select(o => o.Guid.Value).OrderBy(o => o));
                Assert.All(vehicle.Profiles, o => Assert.Equal("Acme", o.Manufacturer));

                var implement = Assert.Single(read.Implements);
                Assert.Equal(implementId.ToString(), implement.Key);
                Assert.Equal(implementProfiles.OrderBy(o => o), implement.Profiles.Select(o => o.Guid.Value).OrderBy(o => o));
                var first = implement.Profiles.First();
                // Implement width and overlap are taken from the first profile; the overlap is its
                // application width less its swath width.
                Assert.Equal(first.ApplicationWidth, implement.Width);
                Assert.Equal(first.ApplicationWidth - first.SwathWidth, implement.Overlap);
                Assert.All(implement.Profiles, o => Assert.Equal(OperationType.Spraying, o.OperationType));

                Assert.Equal("Ann", Assert.Single(read.Operators).Name);
                // UpdatedUTC comes from the modified element, not from created.
                Assert.Equal(new DateTime(2026, 3, 1), read.Operators.Single().UpdatedUTC);
                // The deleted user is still read, but it shows only through WithDeleted.
                Assert.True(read.Operators.WithDeleted().Single(o => o.Name == "Bob").IsDeleted);
                Assert.Equal("Rinse", Assert.IsType<Water>(Assert.Single(read.Products)).Name);
            }
        }

        [Fact]
        public void Materials_TakeKindCropFormAndScaledRate_AndKeepThemWhenWritten()
        {
            var agData = Path.Combine(Card.NewFolder(), "AgData");
            WriteMaterial(agData, "Weed Out", "LIQUID", "HERBICIDE", "LITERS_PER_HECTARE", 25000);
            WriteMaterial(agData, "Corn 1", "ROW_CROP_SEED", "CORN", "KILOSEEDS_PER_ACRE", 320000);
            WriteMaterial(agData, "Oats 1", "GRANULAR_SEED", "OATS", "BUSHELS_PER_ACRE", 30000);
            WriteMaterial(agData, "Urea", "GRANULAR_FERTILIZER", "FERTILIZER_LIME", "KILOGRAMS_PER_HECTARE", 1500000);
            WriteMaterial(agData, "Rinse", "LIQUID", "WATER", "UNKNOWN", 10000);
            WriteMaterial(agData, "Stick", "LIQUID", "ADJUVANT", "OUNCES_PER_ACRE", 12160);

            var first = Card.Read(agData);
            var rates = first.Products.ToDictionary(o => o.Name, o => o.DefaultRate);
            // Stored rates are scaled by unit. Liquid, granular seed and fertilizer rates are
            // divided by 10000 (25000 → 2.5, 30000 → 3, 1500000 → 150). Kiloseeds are divided by
            // 10 (320000 → 32000). The ounces-per-acre value of 12160 comes out as 1.
            Assert.Equal(2.5, rates["Weed Out"], 9);
            Assert.Equal(32000, rates["Corn 1"], 9);
            Assert.Equal(3, rates["Oats 1"], 9);
            Assert.Equal(150, rates["Urea"], 9);
            Assert.Equal(1, rates["Stick"], 9);
            // The maximum, written as twice the rate, scales the same way: 640000 / 10 = 64000.
            Assert.Equal(64000, first.Products.Single(o => o.Name == "Corn 1").MaxRate.Value, 9);

            foreach (var read in new[] { first, Card.WriteAndRead(first) })
            {
                var products = read.Products.ToDictionary(o => o.Name);
                Assert.Equal(ChemicalType.Herbicide, Assert.IsType<Chemical>(products["Weed Out"]).Type);
                Assert.Equal(ChemicalType.Adjuvant, Assert.IsType<Chemical>(products["Stick"]).Type);
                Assert.Equal(MasterCrop.Corn, Assert.IsType<Seed>(products["Corn 1"]).Crop.MasterCrop);
                Assert.Equal(MasterCrop.Oat, Assert.IsType<Seed>(products["Oats 1"]).Crop.MasterCrop);
                Assert.IsType<Fertilizer>(products["Urea"]);
                Assert.IsType<Water>(products["Rinse"]);
                // Crops are collected from the seed materials only, one per class key.
                Assert.Equal(new[] { "CORN", "OATS" }, read.Crops.Select(o => o.Key).OrderBy(o => o));
                var expected = new Dictionary<string, (ProductForm, Units, string)>
                {
                    ["Weed Out"] = (ProductForm.Liquid, Units.Liters, "LITERS_PER_HECTARE"),
                    ["Corn 1"] = (ProductForm.CropSeed, Units.Kernels, "KILOSEEDS_PER_ACRE"),
                    ["Oats 1"] = (ProductForm.GranularSeed, Units.Bushel, "BUSHELS_PER_ACRE"),
                    ["Urea"] = (ProductForm.GranularFertilizer, Units.Kilograms, "KILOGRAMS_PER_HECTARE"),
                    ["Rinse"] = (ProductForm.Liquid, Units.Liters, "UNKNOWN"),
                    ["Stick"] = (ProductForm.Liquid, Units.T_fl_oz, "OUNCES_PER_ACRE"),
                };
                // Each product keeps its rate unit string in the TmxMaterialRateUnit property,
                // which lets the round trip rebuild the same units. The UNKNOWN unit of the water
                // material still gives liters.
                Assert.Equal(expected.OrderBy(o => o.Key), products.Select(o => new KeyValuePair<string, (ProductForm, Units, string)>(o.Key,
                    (o.Value.Form, o.Value.Units, o.Value.Properties.GetValue("TmxMaterialRateUnit", ""))) ).OrderBy(o => o.Key));
                Assert.Equal(32000, products["Corn 1"].DefaultRate, 9);
                Assert.Equal(1, products["Stick"].DefaultRate, 9);
            }

            // A product with no kept rate unit is written in the writer's unit system, its rate
            // unscaled; a dry product that is no seed stays what it is.
            var summary = new Summary();
            // With the imperial writer, kilograms are written as pounds per acre.
            summary.Products.Add(new Fertilizer(Guid.NewGuid().ToString()) { Name = "Potash", Units = Units.Kilograms, DefaultRate = 0.01 });
            // Units.N with no kept rate unit is written as a nitrogen rate per acre, and its 0.01
            // rate comes back unchanged.
            summary.Products.Add(new Fertilizer(Guid.NewGuid().ToString()) { Name = "UAN", Units = Units.N, DefaultRate = 0.01 });
            summary.Products.Add(new Fertilizer(Guid.NewGuid().ToString()) { Name = "Lime", Form = ProductForm.Dry, Units = Units.Kilograms });
            var imperial = new TMXWriter();
            imperial.UserSettings.UnitSystem = UnitSystem.Imperial;
            // WriteAndRead is given the imperial writer here, so the chosen rate units follow that
            // writer's settings.
            var written = Card.WriteAndRead(summary, imperial).Products.ToDictionary(o => o.Name);
            Assert.Equal(Units.Pounds, written["Potash"].Units);
            Assert.Equal("POUNDS_PER_ACRE", written["Potash"].Properties.GetValue("TmxMaterialRateUnit", ""));
            Assert.Equal(0.01, written["UAN"].DefaultRate, 9);
            Assert.Equal("NITROGEN_POUNDS_PER_ACRE", written["UAN"].Properties.GetValue("TmxMaterialRateUnit", ""));
            Assert.IsType<Fertilizer>(written["Lime"]);
        }

        [Fact]
        public void BrokenMaterial_IsLoggedFromAgData_AndPassedOn()
        {
            var folder = Card.NewFolder();
            var agData = Path.Combine(folder, "AgData");
            var path = WriteMaterial(agData, "Urea", "GRANULAR_FERTILIZER", "FERTILIZER_LIME", "KILOGRAMS_PER_HECTARE", 10000);
            // The folder is validated while the archive is still intact and is corrupted only
            // afterwards, so the failure comes from ReadFiles.
            var reader = new TMXReader().ValidateFolder(folder);
            File.WriteAllText(path, "broken");
            var summary = new Summary();

            // The exception still reaches the caller after the error is logged.
            Assert.ThrowsAny<InvalidDataException>(() => reader.ReadFiles(summary));

            var log = Assert.Single(summary.LogMessages);
            Assert.Equal("There was an error processing the .agm file", log.Message);
            Assert.Equal(StatusCode.Error, log.StatusCode);
            // The logged file name is relative to the card folder, starting at AgData.
            Assert.Equal(Path.Combine("AgData", "Materials", Path.GetFileName(path)), log.FileName);

            // Outside an AgData folder the whole path is logged, and the file's own error passed on.
            var outside = WriteMaterial(Card.NewFolder(), "Urea", "GRANULAR_FERTILIZER", "FERTILIZER_LIME", "KILOGRAMS_PER_HECTARE", 10000);
            var file = new TMXMaterialFile(outside);
            File.WriteAllText(outside, "broken");
            Assert.ThrowsAny<InvalidDataException>(() => file.Read(summary));
            // The last message is the one from this second read.
            Assert.Equal(outside, summary.LogMessages.Last().FileName);
        }
    }
}
