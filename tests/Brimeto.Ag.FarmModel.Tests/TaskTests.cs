/*
 * Writes a card with TMXWriter holding one field, operator, vehicle, implement and material, then
 * adds a task archive whose sessions are built from XML, and reads it back through TMXReader. The
 * tests check how the task is listed before reading and how sessions resolve their operator,
 * vehicle, implement and product references against the written resources. They also check how
 * layer samples become data sets, sensor uses and scaled values. Session, Layer and Sample nest in
 * that order inside a session's data element.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Brimeto.Ag.FarmModel.Spatial;
using Brimeto.Ag.FarmModel.TMX;
using Xunit;

namespace Brimeto.Ag.FarmModel.Tests
{
    public class TaskTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own ids. WriteCard and
        /// Session both use these ids, which is how the task's references resolve.
        /// </summary>
        private readonly Guid _field = Guid.NewGuid(), _operator = Guid.NewGuid(), _vehicleProfile = Guid.NewGuid(),
            _implement = Guid.NewGuid(), _material = Guid.NewGuid(), _workOrder = Guid.NewGuid();

        /// <summary>
        /// A card written by TMXWriter with a field, operator, vehicle, implement and material, and
        /// a task whose sessions are the given documents.
        /// </summary>
        private string WriteCard(params XElement[] sessions)
        {
            var summary = new Summary();
            // The field's farm and client supply the Client, Farm and Field properties that the
            // reader lists for the task.
            summary.Fields.Add(new Field(_field.ToString()) { Name = "Home", Farm = new Farm("AcmeNorth") { Name = "North", Client = new Client("Acme") { Name = "Acme" } } });
            summary.Operators.Add(new Operator(_operator.ToString()) { Name = "Ann" });
            var vehicle = new Vehicle(Guid.NewGuid().ToString()) { Name = "Tractor" };
            vehicle.Profiles.Add(new VehicleProfile(_vehicleProfile.ToString()) { Name = "Tractor" });
            summary.Vehicles.Add(vehicle);
            var implement = new Implement(_implement.ToString()) { Name = "Spinner" };
            implement.Profiles.Add(new ImplementProfile(Guid.NewGuid().ToString()) { Name = "Spinner" });
            summary.Implements.Add(implement);
            summary.Products.Add(new Fertilizer(_material.ToString()) { Name = "Urea", Units = Units.Kilograms });
            var folder = Card.NewFolder();
            new TMXWriter().WriteFiles(summary, folder);

            var id = Guid.NewGuid();
            // The task is written after the writer runs, into the same AgData folder. It points at
            // the written field and carries SPREADING and the work order id as properties. The
            // sessions are passed as further archive content.
            Card.WriteArchive(Path.Combine(folder, "AgData", "Tasks", $"{id}.agt"), id, new XElement("task", new XAttribute("uuid", id),
                new XElement("name", "Spreading"), new XElement("time", "2026-04-01T08:00:00.000Z"),
                new XElement("fields", new XElement("field", _field)),
                new XElement("properties", Card.Property("operation", "SPREADING"), Card.Property("work_order_uuid", _workOrder))), sessions);
            return folder;
        }

        /// <summary>
        /// Refers to the vehicle by its profile id but to the implement by the implement's own id;
        /// the reader must resolve both to the written names.
        /// </summary>
        private XElement Session(params XElement[] layers) => new XElement("session", new XAttribute("uuid", Guid.NewGuid()),
            new XElement("start", "2026-04-01T08:00:00Z"), new XElement("end", "2026-04-01T09:00:00Z"),
            new XElement("operator", _operator), new XElement("vehicle", _vehicleProfile), new XElement("implement", _implement),
            new XElement("data", layers));

        /// <summary>
        /// The element is named from the type, for example area_layer. Its one property says what
        /// its rates refer to: a material, or a column unit.
        /// </summary>
        private static XElement Layer(string type, string layerProperty, object value, params XElement[] samples) =>
            new XElement(type + "_layer", new XAttribute("uuid", Guid.NewGuid()), new XElement("properties", Card.Property(layerProperty, value)), samples);

        /// <summary>
        /// Geometry is stored as a base64 string, and each value as a named property.
        /// </summary>
        private static XElement Sample(string type, IGeometry geometry, params (string name, object value)[] values) =>
            new XElement(type, new XAttribute("uuid", Guid.NewGuid()), new XElement("time", "2026-04-01T08:30:00Z"),
                new XElement("geometry", Helper.ToBase64String(geometry)), new XElement("properties", values.Select(o => Card.Property(o.name, o.value))));

        [Fact]
        public void Task_IsListedWithItsField_AndReadWithSessionsAndSamples()
        {
            var folder = WriteCard(
                Session(Layer("area", "material_uuid", _material,
                    Sample("area", Card.Square(0, 0, 10), ("applied_rate", 150), ("speed", 2.5), ("soil_ec", 7), ("moisture", "n/a")))),
                Session(Layer("point", "material_uuid", _material, Sample("point", new Point(1, 2), ("speed", 3)))));

            // Validation lists one entry per task, with place names taken from the field's farm
            // and client, and with the task time as a UTC start time.
            var reader = new TMXReader().ValidateFolder(folder);
            var file = Assert.Single(reader.Files);
            Assert.Equal("Spreading", file.Name);
            Assert.Equal("Acme", file.Properties["Client"]);
            Assert.Equal("North", file.Properties["Farm"]);
            Assert.Equal("Home", file.Properties["Field"]);
            Assert.Equal(DateTimeKind.Utc, Assert.IsType<DateTime>(file.Properties["StartTime"]).Kind);
            Assert.Equal(new DateTime(2026, 4, 1, 8, 0, 0, DateTimeKind.Utc), file.Properties["StartTime"]);

            var summary = new Summary();
            reader.ReadFiles(summary);

            var task = Assert.Single(summary.Tasks);
            // Same, not just equal: the task points to the field object already in the summary.
            Assert.Same(Assert.Single(summary.Fields), task.Field);
            Assert.Equal(TaskType.Spread, task.Type);
            Assert.Equal(_workOrder, task.WorkOrderGuid);
            Assert.Equal(2, task.Sessions.Count);
            foreach (var session in task.Sessions)
            {
                Assert.Equal("Ann", Assert.Single(session.Operators).Operator.Name);
                Assert.Equal("Tractor", Assert.Single(session.Vehicles).Vehicle.Name);
                Assert.Equal("Spinner", Assert.Single(session.Implements).Implement.Name);
                Assert.Equal("Urea", Assert.Single(session.Products).Product.Name);
                Assert.Equal(new DateTime(2026, 4, 1, 9, 0, 0, DateTimeKind.Utc), session.EndUTC);
            }

            var area = Assert.Single(task.Sessions[0].DataSets);
            var sample = Assert.Single(area.Samples);
            Assert.IsType<Polygon>(sample.Geometry);
            // Sensor uses follow the order of the properties. soil_ec has no known type, so it
            // becomes UnknownSensor under its own name. moisture still gets a sensor use.
            Assert.Equal(new[] { SensorType.AppliedRate, SensorType.GroundSpeed, SensorType.UnknownSensor, SensorType.Moisture },
                area.SensorUses.Select(o => o.Sensor.Type));
            var rate = sample.SampleValues[0];
            // The applied rate of 150 is read as 15 in kilograms per hectare and is tied to the
            // layer's material.
            Assert.Equal(15, rate.SensorUseValue.Value, 9);
            Assert.Equal(Units.kgPha, rate.SensorUseValue.SensorUse.Sensor.Units);
            Assert.Equal("Urea", rate.Product.Name);
            // Only three values are kept, because the moisture value "n/a" is not a number and
            // adds none.
            Assert.Equal(new[] { 2.5, 7 }, sample.SampleValues.Skip(1).Select(o => o.SensorUseValue.Value));
            Assert.Equal("soil_ec", area.SensorUses[2].Sensor.Name);
            Assert.Equal(3, Assert.Single(Assert.Single(Assert.Single(task.Sessions[1].DataSets).Samples).SampleValues).SensorUseValue.Value);
        }

        [Fact]
        public void Samples_FollowTheSensorAndRateRules()
        {
            // A session whose data element is removed, to check that it is still read.
            var bare = Session();
            bare.Element("data").Remove();
            var folder = WriteCard(bare, Session(
                Layer("area", "material_uuid", _material, Sample("area", Card.Square(0, 0, 1), ("applied_rate", 100), ("speed", 1))),
                Layer("area", "material_uuid", _material, Sample("area", Card.Square(1, 0, 1), ("applied_rate", 200), ("speed", 2))),
                Layer("area", "prescription_column_units", "LITERS_PER_HECTARE", Sample("area", Card.Square(2, 0, 1), ("applied_rate", 300))),
                Layer("line", "material_uuid", _material, Sample("line", new Line { new Point(0, 0), new Point(1, 1) }, ("speed", "NaN")))));

            var sessions = Assert.Single(Card.Read(folder).Tasks).Sessions;
            // A session without data is kept, with no data sets.
            Assert.Empty(sessions[0].DataSets);
            var session = sessions[1];
            var sets = session.DataSets;

            // The line layer's only sample has no usable value, so the layer is left out.
            Assert.Equal(3, sets.Count);
            // Each data set has its own applied-rate sensor, keyed from the set's key, while the
            // speed sensor is one shared object.
            var rateSensors = sets.Select(o => o.SensorUses[0].Sensor).ToList();
            Assert.Equal(sets.Select(o => "applied_rate_" + o.Key), rateSensors.Select(o => o.Key));
            Assert.Equal(new Units?[] { Units.kgPha, Units.kgPha, Units.LPha }, rateSensors.Select(o => o.Units));
            // Material layers give 100 → 10 and 200 → 20 kg/ha. The layer with only a
            // liters-per-hectare column unit gives 300 → 0.03 L/ha and no product.
            Assert.Equal(new[] { 10, 20, 0.03 }, sets.Select(o => Math.Round(o.Samples.Single().SampleValues[0].SensorUseValue.Value, 9)));
            Assert.Null(sets[2].Samples.Single().SampleValues[0].Product);
            Assert.Same(sets[0].SensorUses[1].Sensor, sets[1].SensorUses[1].Sensor);
            Assert.Equal("GroundSpeed", sets[0].SensorUses[1].Sensor.Name);
            // Both material layers name Urea, yet the session lists it once.
            Assert.Equal("Urea", Assert.Single(session.Products).Product.Name);
        }

        [Fact]
        public void UnselectedTask_IsNotRead()
        {
            var reader = new TMXReader().ValidateFolder(WriteCard(Session()));
            // Unselecting the listed task keeps ReadFiles from reading it, while the field written
            // by TMXWriter is still read.
            reader.Files.Single().IsSelected = false;
            var summary = new Summary();

            reader.ReadFiles(summary);

            Assert.Empty(summary.Tasks);
            Assert.Single(summary.Fields);
        }
    }
}
