/*
 * Round-trip tests of fields through TMXWriter and TMXReader. One covers a field with a farm, a
 * client, a two-part boundary, landmarks of several types and each kind of guidance pattern.
 * Another covers how missing or NULL-named farms and clients come back. A third covers legacy
 * boundary export, which adds one OtherArea landmark per boundary polygon, with ids derived from
 * the field's Guid.
 */
using System;
using System.Linq;
using Brimeto.Ag.FarmModel.Guidance;
using Brimeto.Ag.FarmModel.Spatial;
using Brimeto.Ag.FarmModel.TMX;
using Xunit;

namespace Brimeto.Ag.FarmModel.Tests
{
    public class FieldTests
    {
        private static string NewKey() => Guid.NewGuid().ToString();

        /// <summary>
        /// Sets Guid from Key, so each item's written id equals its key; Guid.Parse throws
        /// FormatException if the key is not GUID text, which is why keys here come from NewKey.
        /// </summary>
        private static T WithId<T>(T item) where T : BaseObject
        {
            item.Guid = Guid.Parse(item.Key);
            return item;
        }

        [Fact]
        public void Field_WrittenAndRead_KeepsFarmBoundaryLandmarksAndGuidance()
        {
            // Client and farm keys are plain strings rather than GUIDs, so WithId is not used on
            // them.
            var client = new Client("Acme") { Name = "Acme" };
            var field = WithId(new Field(NewKey())
            {
                Name = "North 40",
                Farm = new Farm("AcmeHill") { Name = "Hill", Client = client },
                Boundary = new MultiPolygon { Card.Square(0, 0, 100), Card.Square(200, 0, 50) }
            });
            field.Landmarks.Add(WithId(new Landmark(NewKey()) { Name = "Pond", Type = LandmarkType.OtherArea, Geometry = Card.Square(10, 10, 5) }));
            field.Landmarks.Add(WithId(new Landmark(NewKey()) { Name = "Stone", Type = LandmarkType.Rock, Geometry = new Point(20, 30) }));
            field.Landmarks.Add(WithId(new Landmark(NewKey()) { Name = "Aphids", Type = LandmarkType.PestObservation, Geometry = new Point(40, 50) }));
            field.Landmarks.Add(WithId(new Landmark(NewKey()) { Name = "Pole", Type = LandmarkType.Obstacle, Geometry = new Point(60, 70) }));
            var ab = WithId(new ABLine(NewKey()) { Name = "AB", A = new Point(0, 0), B = new Point(0, 100) });
            var curve = WithId(new Curve(NewKey()) { Name = "Creek" });
            curve.Points.AddRange(new[] { new Point(0, 0), new Point(10, 5), new Point(20, 0) });
            var pivot = WithId(new Pivot(NewKey()) { Name = "Pivot", Center = new Point(100, 200), Radius = 50 });
            var headland = WithId(new Headland(NewKey()) { Name = "Edge", NumberOfSwaths = 3 });
            headland.Points.AddRange(Card.Square(0, 0, 100)[0]);
            var infill = WithId(new ABLine(NewKey()) { Name = "Infill", A = new Point(5, 5), B = new Point(5, 95) });
            // Three groups hold one pattern each and share that pattern's key; the fourth group,
            // keyed by the headland, holds the headland and then its infill line.
            foreach (var pattern in new Pattern[] { ab, curve, pivot })
                field.GuidanceGroups.Add(new PatternGroup(pattern.Key) { Patterns = { pattern } });
            field.GuidanceGroups.Add(new PatternGroup(headland.Key) { Patterns = { headland, infill } });
            var summary = new Summary();
            summary.Fields.Add(field);

            var read = Card.WriteAndRead(summary);

            var readField = Assert.Single(read.Fields);
            Assert.Equal(field.Key, readField.Key);
            Assert.Equal("North 40", readField.Name);
            Assert.Equal("Hill", readField.Farm.Name);
            // Assert.Same requires that the reader link the farm to the very Client object it adds
            // to Clients, not to a separate one.
            Assert.Same(Assert.Single(read.Clients), readField.Farm.Client);
            Assert.Equal("Acme", readField.Farm.Client.Name);
            Assert.Equal(2, readField.Boundary.Count);
            // This is the second polygon's outline, second point: Square(200, 0, 50) runs (200,
            // 0), (250, 0), so X is 250.
            Assert.Equal(250, readField.Boundary[1][0][1].X);
            // The field was written with no Origin, yet reads back with X 0, the first point of
            // its boundary.
            Assert.Equal(0, readField.Origin.X);

            var landmarks = readField.Landmarks.ToDictionary(o => o.Name);
            Assert.Equal(LandmarkType.OtherArea, landmarks["Pond"].Type);
            // Five points, because the polygon landmark keeps its closing point, which repeats the
            // first.
            Assert.Equal(5, Assert.IsType<Polygon>(landmarks["Pond"].Geometry)[0].Count);
            Assert.Equal(LandmarkType.Rock, landmarks["Stone"].Type);
            Assert.Equal(30, Assert.IsType<Point>(landmarks["Stone"].Geometry).Y);
            Assert.Equal(LandmarkType.PestObservation, landmarks["Aphids"].Type);
            Assert.Equal(LandmarkType.Obstacle, landmarks["Pole"].Type);

            var patterns = readField.GuidanceGroups.SelectMany(o => o.Patterns).ToDictionary(o => o.Key);
            var readAb = Assert.IsType<ABLine>(patterns[ab.Key]);
            Assert.Equal(100, readAb.B.Y);
            Assert.Equal(10, Assert.IsType<Curve>(patterns[curve.Key]).Points[1].X);
            var readPivot = Assert.IsType<Pivot>(patterns[pivot.Key]);
            // The center is compared to six decimal places, allowing a small floating error, while
            // the radius must match exactly.
            Assert.Equal(100, readPivot.Center.X, 6);
            Assert.Equal(200, readPivot.Center.Y, 6);
            Assert.Equal(50, readPivot.Radius);
            Assert.Equal(3, Assert.IsType<Headland>(patterns[headland.Key]).NumberOfSwaths);
            var group = Assert.Single(readField.GuidanceGroups, o => o.Key == headland.Key);
            // Order inside the group is kept: the headland first, then the infill.
            Assert.Equal(new[] { headland.Key, infill.Key }, group.Patterns.Select(o => o.Key));
            // Four groups are written and four are read, so none are merged or split.
            Assert.Equal(4, readField.GuidanceGroups.Count);
        }

        [Fact]
        public void FieldFarmAndClient_FollowTheUnknownAndNullRules()
        {
            var summary = new Summary();
            summary.Fields.Add(new Field(NewKey()) { Name = "FarmOnly", Farm = new Farm("North") { Name = "North" } });
            // A farm whose name is literally NULL, with a real client.
            summary.Fields.Add(new Field(NewKey()) { Name = "NullFarm", Farm = new Farm("AcmeNULL") { Name = "NULL", Client = new Client("Acme") { Name = "Acme" } } });
            summary.Fields.Add(new Field(NewKey()) { Name = "Neither" });

            var fields = Card.WriteAndRead(summary).Fields.ToDictionary(o => o.Name);

            Assert.Equal("North", fields["FarmOnly"].Farm.Name);
            // A missing client reads back with the name UNKNOWN, and a farm named NULL reads back
            // as UNKNOWN with its client unchanged.
            Assert.Equal("UNKNOWN", fields["FarmOnly"].Farm.Client.Name);
            Assert.Equal("UNKNOWN", fields["NullFarm"].Farm.Name);
            Assert.Equal("Acme", fields["NullFarm"].Farm.Client.Name);
            // No farm written means a null Farm on reading, not an UNKNOWN one.
            Assert.Null(fields["Neither"].Farm);
        }

        [Fact]
        public void LegacyBoundaries_AreWrittenAsGenericBoundaries_AndReadAsOtherAreas()
        {
            var id = Guid.Parse("6f1c0d3e-5a2b-4c9d-8e7f-0000000000ff");
            var summary = new Summary();
            summary.Fields.Add(new Field(id.ToString()) { Guid = id, Name = "Home", Boundary = new MultiPolygon { Card.Square(0, 0, 10), Card.Square(20, 0, 10) } });
            var writer = new TMXWriter();
            ((TMXWriterSettings)writer.UserSettings).ExportLegacyBoundaries = true;

            var field = Assert.Single(Card.WriteAndRead(summary, writer).Fields);

            // Ordered by key so that index 0 is the first polygon's landmark; the hex keys have
            // equal length, so they sort correctly as text.
            var boundaries = field.Landmarks.OrderBy(o => o.Key).ToList();
            // Two boundary polygons give two landmarks, all OtherArea. The keys add 1 and 2 to the
            // Guid's last part: hex ff + 1 = 100 for the first polygon, ff + 2 = 101 for the
            // second.
            Assert.All(boundaries, o => Assert.Equal(LandmarkType.OtherArea, o.Type));
            // Ids follow the field's Guid, carrying into the next byte.
            Assert.Equal(new[] { "6f1c0d3e-5a2b-4c9d-8e7f-000000000100", "6f1c0d3e-5a2b-4c9d-8e7f-000000000101" }, boundaries.Select(o => o.Key));
            // boundaries[1] came from Square(20, 0, 10), so its outline starts at X 20, confirming
            // that polygon order matches key order.
            Assert.Equal(20, Assert.IsType<Polygon>(boundaries[1].Geometry)[0][0].X);
            // The field keeps both boundary polygons as well, so the landmarks come in addition to
            // them.
            Assert.Equal(2, field.Boundary.Count);
        }
    }
}
