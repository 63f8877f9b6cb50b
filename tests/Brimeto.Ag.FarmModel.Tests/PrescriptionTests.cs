/*
 * Exports prescription maps through TMXWriter and reads the shapefiles back with the
 * NetTopologySuite Esri reader, checking file names, zone geometry and the RATE attribute. Both
 * tests share Export, which builds one fixed summary, so the tests differ only in the writer's
 * unit system.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Ag.FarmModel.Shared.Prescriptions;
using Brimeto.Ag.FarmModel.Spatial;
using Brimeto.Ag.FarmModel.TMX;
using NetTopologySuite.IO.Esri;
using Xunit;
using Nts = NetTopologySuite.Geometries;

namespace Brimeto.Ag.FarmModel.Tests
{
    public class PrescriptionTests
    {
        /// <summary>
        /// Builds three work orders, two with maps and one without. The first test's file listing
        /// therefore also shows that a work order lacking an RxMap gets no shapefile. Returns the
        /// Prescriptions folder under AgData.
        /// </summary>
        private static string Export(TMXWriter writer)
        {
            var summary = new Summary();
            var spring = new RxMap();
            spring.Zones.Add(new RxZone { Geometry = Card.Square(0, 0, 100), Rate = 0.01 });
            spring.Zones.Add(new RxZone { Geometry = new MultiPolygon { Card.Square(200, 0, 10), Card.Square(300, 0, 10) }, Rate = 0.02 });
            var fall = new RxMap();
            fall.Zones.Add(new RxZone { Geometry = Card.Square(0, 0, 50), Rate = 0.005 });
            summary.WorkOrders.Add(new WorkOrder(Guid.NewGuid().ToString()) { Name = "Spring/N", RxMap = spring });
            summary.WorkOrders.Add(new WorkOrder(Guid.NewGuid().ToString()) { Name = "Fall", RxMap = fall });
            summary.WorkOrders.Add(new WorkOrder(Guid.NewGuid().ToString()) { Name = "NoMap" });
            var folder = Card.NewFolder();
            writer.WriteFiles(summary, folder);
            return Path.Combine(folder, "AgData", "Prescriptions");
        }

        [Fact]
        public void WriteFiles_ExportsEachRxMapAsAShapefilePerHectare()
        {
            var folder = Export(new TMXWriter());

            // The slash in "Spring/N" is not kept in the file name; it comes out as an underscore.
            Assert.Equal(new[] { "Fall.shp", "Spring_N.shp" }, Directory.GetFiles(folder, "*.shp").Select(Path.GetFileName).OrderBy(o => o));
            var zones = Shapefile.ReadAllFeatures(Path.Combine(folder, "Spring_N.shp"));
            Assert.Equal(2, zones.Length);
            // Zone rates are per square metre and are written per hectare: 0.01 × 10000 = 100,
            // 0.02 gives 200, and Fall's 0.005 gives 50.
            Assert.Equal(100, (double)zones[0].Attributes["RATE"], 6);
            Assert.Equal(10000, zones[0].Geometry.Area, 6);
            Assert.Equal(200, (double)zones[1].Attributes["RATE"], 6);
            // The zone made of two squares stays one feature and is read back as a multipolygon.
            Assert.Equal(2, Assert.IsType<Nts.MultiPolygon>(zones[1].Geometry).NumGeometries);
            Assert.Equal(50, (double)Shapefile.ReadAllFeatures(Path.Combine(folder, "Fall.shp")).Single().Attributes["RATE"], 6);
        }

        [Fact]
        public void ImperialSettings_ExportRatesPerAcre()
        {
            var writer = new TMXWriter();
            writer.UserSettings.UnitSystem = UnitSystem.Imperial;

            var zones = Shapefile.ReadAllFeatures(Path.Combine(Export(writer), "Spring_N.shp"));

            // In imperial units the same 0.01 is scaled by the square metres in an acre: 0.01 ×
            // 4046.8564224 = 40.468564224.
            Assert.Equal(40.468564224, (double)zones[0].Attributes["RATE"], 6);
        }
    }
}
