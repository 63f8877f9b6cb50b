/*
 * Exports a farm data Summary into an AgData folder tree: a top-level manifest, then one file for
 * each field, implement profile, vehicle profile, material and operator, plus a Prescriptions
 * subfolder. WriteFiles drives the sequence, and each resource writer creates its own subfolder.
 * Fields, implements and vehicles are built over a previously stored raw XML payload when one
 * parses with the right root, so unknown elements survive. Every resource goes through WriteFile,
 * which writes plain XML when Context is "TAM" and otherwise a zip holding a manifest and a
 * {uuid}.xml.gz.enc entry. Missing timestamps fall back to the 1970 UTC epoch in DefaultTime.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Brimeto.Ag.FarmModel.Extensions;
using Brimeto.Ag.FarmModel.Guidance;
using Brimeto.Ag.FarmModel.Shared.Prescriptions;
using Brimeto.Ag.FarmModel.Spatial;

namespace Brimeto.Ag.FarmModel.TMX
{
    /// <summary>
    /// This class writes *.agdata directories which can be read by Farm Works.
    /// File format deliberately leaves out namespaces per Farm Works request to minimize files sizes and avoid potential parsing issues with the Mono web framework.
    /// </summary>
    public class TMXWriter : IWriter
    {
        /// <summary>
        /// Square metres per hectare, the starting factor of the rate conversion chosen in
        /// GetMaterialRateUnit and multiplied into every target_rate value of a material.
        /// </summary>
        private const double M2perHA = 10000;

        public string Application { get; set; }
        public string ApplicationVersion { get; set; }
        /// <summary>
        /// Only the exact, case-sensitive string "TAM" is checked in WriteFile; null or any other
        /// value produces zipped output.
        /// </summary>
        public string Context { get; set; }  //Used to indicate whether the context is XFC or TAM (if it is TAM, then we will not encrypt the file)
        public Settings UserSettings { get; private set; }

        public bool UseMetric
        {
            // A null UserSettings counts as not metric here, so prescriptions are exported with
            // UseMetric false in that case.
            get { return UserSettings != null && UserSettings.UnitSystem == UnitSystem.Metric; }
        }

        public bool ExportLegacyBoundaries
        {
            // UserSettings is only assigned in the constructor, to a TMXWriterSettings, so the
            // cast holds within this class; a null value yields false.
            get { return ((TMXWriterSettings)UserSettings)?.ExportLegacyBoundaries ?? false; }
        }

        /// <summary>
        /// Epoch fallback written as the modified or time value whenever an object has no
        /// UpdatedUTC, so output is deterministic for objects never updated.
        /// </summary>
        private readonly DateTime DefaultTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public TMXWriter()
        {
            UserSettings = new TMXWriterSettings();
        }
        /// <summary>
        /// Entry point: makes AgData under the given folder, writes the top-level manifest only
        /// when summary.Source is set, then writes fields, implements, vehicles, materials,
        /// operators and prescriptions in that order.
        /// </summary>
        public void WriteFiles(Summary summary, string folder)
        {
            var targetDir = Path.Combine(folder, "AgData");
            if (!Directory.Exists(targetDir))
                Directory.CreateDirectory(targetDir);
            var manifestPath = Path.Combine(targetDir, "manifest.xml");
            if (summary.Source != null)
            {
                var guid = summary.Source.Guid;
                // A fresh random 16-byte IV for each export, recorded in the manifest as text
                // through Helper.ByteArrayToString.
                byte[] iv = new byte[16];
                using (RandomNumberGenerator csprng = RandomNumberGenerator.Create())
                    csprng.GetBytes(iv);

                // XmlWriter.Create with a path replaces any existing manifest.xml, so repeated
                // exports to one folder overwrite it.
                using (XmlWriter writer = XmlWriter.Create(manifestPath))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("manifest");
                    writer.WriteElementString("name", summary.Source.FileName);
                    writer.WriteElementString("uuid", guid.ToString());
                    writer.WriteStartElement("source");
                    writer.WriteElementString("product", summary.Source.DisplayType);
                    writer.WriteElementString("serial", summary.Source.SerialNumber);
                    writer.WriteEndElement();
                    writer.WriteStartElement("key");
                    writer.WriteElementString("version", "0");
                    writer.WriteElementString("iv", Helper.ByteArrayToString(iv));
                    writer.WriteEndElement();
                    writer.WriteStartElement("entries");
                    // The listed entry name is the source Guid followed by .xml.gz.enc, the same
                    // naming WriteFile uses for resource entries.
                    writer.WriteElementString("entry", string.Format("{0}.xml.gz.enc", guid));
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
            }

            WriteFields(summary, targetDir);
            WriteImplements(summary, targetDir);
            WriteVehicles(summary, targetDir);
            WriteMaterials(summary, targetDir);
            WriteOperators(summary, targetDir);
            WritePrescriptions(summary, targetDir);
        }

        /// <summary>
        /// Writes into a Prescriptions subfolder of the given path and returns whatever
        /// RxUtilities.ExportPrescriptions returns; work orders without an RxMap are skipped before
        /// export.
        /// </summary>
        public string WritePrescriptions(Summary summary, string path)
        {
            var rxPath = CreateRxFolder(path);
            var workOrders = summary.WorkOrders.Where(o => o.RxMap != null);
            return RxUtilities.ExportPrescriptions(workOrders, rxPath, UseMetric, null);
        }

        private void WriteMaterials(Summary summary, string folder)
        {
            // A null UserSettings defaults to metric units for materials.
            var unitSystem = UserSettings?.UnitSystem ?? UnitSystem.Metric;

            var materialsDir = Path.Combine(folder, "Materials");
            if (!Directory.Exists(materialsDir))
                Directory.CreateDirectory(materialsDir);

            foreach (var prod in summary.Products)
            {
                var uuid = prod.GetUuid();
                // Material files are named by the product uuid with the .agm extension, so a
                // product keeps the same file across exports.
                var file = Path.Combine(materialsDir, $"{uuid}.agm");

                WriteFile(file, uuid, prod.Name, summary.Source, (xwriter) =>
                {
                    xwriter.WriteStartDocument();
                    xwriter.WriteStartElement("material");
                    xwriter.WriteAttributeString("uuid", uuid.ToString());
                    xwriter.WriteAttributeBoolean("isDeleted", prod.IsDeleted);
                    xwriter.WriteElementString("modified", (prod.UpdatedUTC ?? DefaultTime).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
                    xwriter.WriteElementString("name", prod.Name);
                    // GetMaterialRateUnit is called here partly for its out conversion, which the
                    // target_rate values further down reuse.
                    xwriter.WriteElementString("units", GetMaterialRateUnit(prod, unitSystem, out var conversion).ToString());
                    xwriter.WriteElementString("type", GetProductType(prod).ToString());
                    xwriter.WriteElementString("class", GetProductClass(prod).ToString());
                    xwriter.WriteElementString("manufacturer", prod.Manufacturer);
                    xwriter.WriteElementString("notes", prod.Notes);
                    xwriter.WriteElementNullableDouble("density", prod.Density);
                    xwriter.WriteElementBoolean("trusted", true);

                    // Chemical and Seed each get their own extra elements; any other product type
                    // gets neither block.
                    if (prod is Chemical chemical)
                    {
                        xwriter.WriteElementString("epa_number", chemical.EPANumber);
                        xwriter.WriteElementBoolean("restricted", chemical.RestrictedEntry);
                        xwriter.WriteElementBoolean("posting_required", chemical.PostingRequired);
                        xwriter.WriteElementNullableDouble("max_wind_speed", chemical.MaximumWindSpeed);
                        xwriter.WriteElementNullableDouble("buffer_dist", chemical.BufferDistance);
                    }
                    else if (prod is Seed seed)
                    {
                        xwriter.WriteElementNullableDouble("seeds_per_kilogram", seed.SeedWeight);
                        xwriter.WriteElementNullableDouble("bushel_weight", seed.BushelWeight);
                    }

                    // Optional rates that are null become 0 before scaling. Example: a Dry product
                    // in Kilograms with DefaultRate 2 has conversion 10000, so rate_1 is 20000; a
                    // CropSeed product with DefaultRate 3.5 has conversion 10, so rate_1 is 35.
                    var rateOne = prod.DefaultRate * conversion;
                    var rateTwo = (prod.AlternateTargetRate ?? 0.0) * conversion;
                    var inc = (prod.RateIncrement ?? 0.0) * conversion;
                    var min = (prod.MinRate ?? 0.0) * conversion;
                    var max = GetMaxRate(prod) * conversion;

                    xwriter.WriteStartElement("target_rate");
                    xwriter.WriteElementDouble("rate_1", rateOne);
                    xwriter.WriteElementDouble("rate_2", rateTwo);
                    xwriter.WriteElementDouble("increment", inc);
                    xwriter.WriteElementDouble("minimum", min);
                    xwriter.WriteElementDouble("maximum", max);
                    xwriter.WriteEndElement();

                    xwriter.WriteEndElement();
                    xwriter.WriteEndDocument();
                });
            }
        }

        /// <summary>
        /// Uses MaxRate only when it is set and positive; otherwise returns the larger of
        /// DefaultRate and AlternateTargetRate. Example: MaxRate 0, default 5, alternate 8 gives 8;
        /// MaxRate null, alternate null, default -1 gives 0.
        /// </summary>
        private double GetMaxRate(Product prod)
        {
            if (prod.MaxRate != null && prod.MaxRate.Value > 0)
                return prod.MaxRate.Value;
            return Math.Max(prod.DefaultRate, prod.AlternateTargetRate ?? 0);
        }

        /// <summary>
        /// Writes one .agv file per vehicle profile, deleted ones included, for vehicles that have
        /// a Profiles collection. Returns before creating the Vehicles folder when the vehicle
        /// count is zero. The profile's Data bytes serve as the raw XML base.
        /// </summary>
        private void WriteVehicles(Summary summary, string folder)
        {
            if (summary.Vehicles.TotalCount == 0)
                return;

            var vehiclesDir = Path.Combine(folder, "Vehicles");
            if (!Directory.Exists(vehiclesDir))
                Directory.CreateDirectory(vehiclesDir);

            foreach (var vehicle in summary.Vehicles.WithDeleted().Where(o => o.Profiles != null))
            {
                foreach (var vp in vehicle.Profiles.WithDeleted())
                {
                    var uuid = vp.GetUuid();
                    var file = Path.Combine(vehiclesDir, $"{uuid}.agv");
                    WriteRawResource(file, "vehicle", uuid, vp, vp.Data, summary.Source, null, (root) =>
                    {
                        // Links the profile file to its owning vehicle; SetElementValue replaces
                        // any parentUuid kept from the raw payload.
                        root.SetElementValue("parentUuid", vehicle.GetUuid());
                    });
                }
            }
        }

        /// <summary>
        /// Mirrors WriteVehicles for implement profiles (.agi), but always creates the Implements
        /// folder, even when there are no implements.
        /// </summary>
        private void WriteImplements(Summary summary, string folder)
        {
            var implementsDir = Path.Combine(folder, "Implements");
            if (!Directory.Exists(implementsDir))
                Directory.CreateDirectory(implementsDir);

            foreach (var implement in summary.Implements.WithDeleted().Where(o => o.Profiles != null))
            {
                foreach (var ip in implement.Profiles.WithDeleted())
                {
                    var uuid = ip.GetUuid();
                    var file = Path.Combine(implementsDir, $"{uuid}.agi");
                    WriteRawResource(file, "implement", uuid, ip, ip.Data, summary.Source, null, (root) =>
                    {
                        root.SetElementValue("parentUuid", implement.GetUuid());
                        // SetElementValue removes the element when BeaconId is null, so a stale
                        // beaconId from the raw payload does not survive.
                        root.SetElementValue("beaconId", implement.BeaconId);
                    });
                }
            }
        }

        /// <summary>
        /// Operator files are named from the operator's name, not its uuid, after invalid file name
        /// characters become underscores. Operators whose sanitized names match share one path, so
        /// the last one written remains.
        /// </summary>
        private void WriteOperators(Summary summary, string folder)
        {
            var targetDir = Path.Combine(folder, "Users");
            if (!Directory.Exists(targetDir))
                Directory.CreateDirectory(targetDir);

            foreach (var o in summary.Operators.WithDeleted())
            {
                var name = RemoveIllegalCharacters(o.Name);
                var path = Path.Combine(targetDir, name + ".agu");
                var uuid = o.GetUuid();
                WriteFile(path, uuid, o.Name, summary.Source, (xwriter) =>
                {
                    // Builds the user_profile document in memory and streams it into the writer
                    // supplied by WriteFile. Created uses UpdatedUTC or, if missing, the current
                    // UTC time, with two fractional digits.
                    var root = new XElement("user_profile");
                    var doc = new XDocument(root);
                    root.SetAttributeValue("uuid", uuid.ToString());
                    root.SetAttributeValue("isDeleted", o.IsDeleted);
                    root.SetElementValue("name", o.Name);
                    root.SetElementValue("created", (o.UpdatedUTC ?? DateTime.UtcNow).ToString("yyyy-MM-ddTHH:mm:ss.ffZ"));
                    doc.WriteTo(xwriter);
                });
            }
        }

        /// <summary>
        /// Writes one .agf file per field, deleted ones included. Each file combines the stored raw
        /// field XML, if any, with the field's origin, client, farm, extent, boundaries, landmarks
        /// and guidance sets.
        /// </summary>
        private void WriteFields(Summary summary, string folder)
        {
            var targetDir = Path.Combine(folder, "Fields");
            if (!Directory.Exists(targetDir))
                Directory.CreateDirectory(targetDir);

            foreach (var field in summary.Fields.WithDeleted())
            {
                var uuid = field.GetUuid();
                // The origin is computed once per field and reused both for the field's origin
                // element and as the fallback origin of guidance sets that have none.
                var fieldOrigin = field.GetOrCreateOrigin(true);

                var path = Path.Combine(targetDir, $"{uuid}.agf");
                // Null bytes make WriteRawResource look for stored XML in the field's properties.
                // MaxModifiedUtc makes the field's modified time the newest time of the field or
                // anything written inside it.
                WriteRawResource(path, "field", uuid, field, null, summary.Source, MaxModifiedUtc, (root) =>
                {
                    // Set only when absent, so a time carried in the stored XML is preserved.
                    root.SetElementValueIfNotExists("time", DefaultTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
                    root.SetElementValue("origin", Helper.ToBase64String(fieldOrigin));
                    // SetElementValue with a null value removes the element, so a field without a
                    // farm or client loses any client or farm element from the stored XML.
                    root.SetElementValue("client", field.Farm?.Client?.Name);
                    root.SetElementValue("farm", field.Farm?.Name);

                    if (field.Boundary != null && field.Boundary.Any())
                    {
                        // The extent keeps only the first member of each boundary polygon
                        // (Take(1)), so any further members are not part of field_extent.
                        var extent = new MultiPolygon(field.Boundary.Select(o => new Polygon(o.Take(1))));
                        var e = root.GetOrCreateElement("field_extent");
                        e.SetAttributeValue("modified", (field.BoundaryUpdatedUTC ?? DefaultTime).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
                        e.SetValue(Helper.ToBase64String(extent));

                        if (ExportLegacyBoundaries)
                        {
                            var legacyBoundaries = root.GetOrCreateElement("boundaries");
                            // Legacy boundary ids start one past the field Guid and increase per
                            // polygon, so fields with a Guid get the same ids on each export.
                            // Example: field Guid G gives G+1 and G+2 for two polygons. A field
                            // without a Guid gets a random start.
                            var guid = field.Guid?.Increment() ?? Guid.NewGuid();

                            foreach (var p in extent)
                            {
                                var boundary = legacyBoundaries.GetElementByUuid("boundary", guid);
                                boundary.SetElementValue("name", field.Name);
                                boundary.SetElementValue("type", TMXBoundaryType.GENERIC.ToString()); //Field Extent is generic.
                                boundary.SetElementValue("geometry", Helper.ToBase64String(p));
                                boundary.SetElementValueIfNotExists("time", DefaultTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
                                guid = guid.Increment();
                            }
                        }
                    }

                    // Landmarks are split by IsBoundary into the boundaries and landmarks
                    // sections, both including deleted ones so deletions are exported.
                    var boundaries = field.Landmarks.WithDeleted().Where(o => o.IsBoundary()).ToList();
                    if (boundaries.Any())
                    {
                        var eBoundaries = root.GetOrCreateElement("boundaries");
                        foreach (var boundary in boundaries)
                            WriteFieldBoundary(eBoundaries, boundary);
                    }

                    var landmarks = field.Landmarks.WithDeleted().Where(o => !o.IsBoundary()).ToList();
                    if (landmarks.Any())
                    {
                        var eLandmarks = root.GetOrCreateElement("landmarks");
                        foreach (var mark in landmarks)
                            WriteLandmarkInfo(eLandmarks, mark);
                    }

                    // The guidance element is created whenever the field has any group, even if
                    // every group is then skipped for having no patterns.
                    if (field.GuidanceGroups.Any())
                    {
                        var guidance = root.GetOrCreateElement("guidance");
                        foreach (var group in field.GuidanceGroups.Where(o => o.Patterns.TotalCount > 0))
                            WriteFieldGuidance(guidance, group, Helper.ToBase64String(fieldOrigin));
                    }
                });
            }
        }

        /// <summary>
        /// Gathers UpdatedUTC from the field, its guidance groups and their patterns (deleted
        /// included), landmarks, multi-swath groups, farm and client, plus BoundaryUpdatedUTC. Null
        /// objects are dropped first. Max over nullable values ignores nulls and returns null only
        /// when every value is null, in which case WriteRawResource falls back to UpdatedUTC and
        /// then DefaultTime.
        /// </summary>
        private static DateTime? MaxModifiedUtc(Field field)
        {
            return new BaseObject[] { field }.Concat(field.GuidanceGroups)
                .Concat(field.GuidanceGroups.SelectMany(o => o.Patterns.WithDeleted()))
                .Concat(field.Landmarks.WithDeleted())
                .Concat(field.MultiSwathGroups)
                .Concat(new[] { field.Farm })
                .Concat(new[] { field.Farm?.Client })
                .Where(o => o != null)
                .Select(o => o.UpdatedUTC)
                .Concat(new[] { field.BoundaryUpdatedUTC })
                .Max();
        }

        private void WriteFieldBoundary(XElement root, Landmark landmark)
        {
            // Don't write isBoundary="false" attribute as it causes problems
            // if an old version of FM is running in Combine. Since the attribute did not
            // exist before now, writing "false" removes the boundary entirely
            // - from grid
            // - fails to recalculate prescriptions
            // - missing from the tree

            // This attribute was removed after Spring 2019 release. False value or missing isDeleted attribute will both produce same results.
            var xel = root.GetElementByUuid("boundary", landmark.GetUuid());
            // isDeleted is written with its actual value for every boundary.
            xel.SetAttributeValue("isDeleted", landmark.IsDeleted);
            xel.SetElementValue("name", landmark.Name);
            xel.SetElementValue("type", TMXBoundaryType.GENERIC.ToString());
            xel.SetElementValue("geometry", Helper.ToBase64String(landmark.Geometry));
            // modified is refreshed on every export, while time below keeps any value already
            // present.
            xel.SetElementValue("modified", (landmark.UpdatedUTC ?? DefaultTime).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
            xel.SetElementValueIfNotExists("time", DefaultTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
        }

        /// <summary>
        /// A group of exactly two patterns, one Headland and one other, is written as a linked
        /// pair: the other pattern first, then the headland with an infill_id pointing to it. Every
        /// other group writes each pattern on its own. Example: [Curve, Headland] gives two sets,
        /// with the headland referencing the curve; three patterns or two headlands give separate
        /// sets with no infill_id.
        /// </summary>
        private void WriteFieldGuidance(XElement guidance, PatternGroup guidanceGroup, string fieldOrigin)
        {
            var patterns = guidanceGroup.Patterns.WithDeleted().ToList();
            var headland = patterns.FirstOrDefault(o => o is Headland);
            var pattern = patterns.FirstOrDefault(o => !(o is Headland));

            // When Headland exists add Headland metadata to Pattern.properties and add infill_id to Headland.
            if (patterns.Count == 2 && headland != null && pattern != null)
            {
                WriteFieldGuidanceSet(guidance, pattern, null, fieldOrigin);
                WriteFieldGuidanceSet(guidance, headland, pattern, fieldOrigin);
                return;
            }

            // Save all present guidance as individual TmsGuidanceSets
            foreach (var p in patterns)
                WriteFieldGuidanceSet(guidance, p, null, fieldOrigin);
        }

        /// <summary>
        /// Writes or updates one guidance_set keyed by the pattern uuid; patterns of unrecognized
        /// type are skipped entirely. Properties are set only when absent, so values already in the
        /// stored XML win over the pattern's own properties.
        /// </summary>
        private void WriteFieldGuidanceSet(XElement guidance, Pattern pattern, Pattern infill, string fieldOrigin)
        {
            var type = GetGuidanceType(pattern);
            if (type == TMXGuidanceType.UNKNOWN)
                return;

            var guidanceSetId = pattern.GetUuid();
            var guidanceSet = guidance.GetElementByUuid("guidance_set", guidanceSetId);
            var modified = pattern.UpdatedUTC ?? DefaultTime;

            guidanceSet.SetAttributeValue("isDeleted", pattern.IsDeleted);
            guidanceSet.SetElementValue("name", pattern.Name);
            guidanceSet.SetElementValue("type", type.ToString());
            guidanceSet.SetElementValue("modified", modified.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
            guidanceSet.SetElementValueIfNotExists("time", (pattern.UpdatedUTC ?? DefaultTime).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
            // A pattern's own origin takes precedence; patterns without one inherit the field
            // origin passed in.
            guidanceSet.SetElementValue("origin", (pattern.Origin == null ? null : Helper.ToBase64String(pattern.Origin)) ?? fieldOrigin);
            // Casting to int? lets a missing algorithm become null, which removes the algorithm
            // element.
            guidanceSet.SetElementValue("algorithm", (int?)pattern.Algorithm);

            var properties = guidanceSet.GetOrCreateElement("properties");
            properties.SetPropertyValueIfNotExists("width", pattern.Properties.GetValue("TmxGuidanceWidth", 0.0));
            if (pattern.Properties.TryGetValue("TmxGuidanceOperation", out int operation))
                properties.SetPropertyValueIfNotExists("operation", operation);
            properties.SetPropertyValueIfNotExists("shift_distance", pattern.Properties.GetValue("TmxGuidanceShiftDistance", 0.0));

            // Non-headland patterns, and headlands with no swath count, get num_headlands 0.
            properties.SetPropertyValueIfNotExists("num_headlands", type == TMXGuidanceType.HEADLAND ? ((Headland)pattern).NumberOfSwaths ?? 0 : 0);

            if (type == TMXGuidanceType.PIVOT)
                properties.SetPropertyValueIfNotExists("pivot_radius", ((Pivot)pattern).Radius);

            if (infill != null)
            {
                var id = infill.GetUuid();
                // The infill_id element carries the uuid of the pattern this headland surrounds.
                guidanceSet.GetElementByUuid("infill_id", id);
            }

            var line = guidanceSet.GetOrCreateElement("line");
            // The line uuid and time are only set when missing, so a line element kept from stored
            // XML keeps its identity, while a new one gets a random uuid and the current time.
            line.SetAttributeValueIfNotExists("uuid", Guid.NewGuid().ToString());
            line.SetElementValueIfNotExists("time", DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));

            var geometry = GetGuidanceGeometry(pattern, out var lineType);
            line.SetElementValue("type", lineType.ToString());
            line.SetElementValue("geometry", Helper.ToBase64String(geometry));

            // Outer boundary first, then inner; each is only touched when the set already
            // references a boundary by uuid.
            UpdateGuidanceBoundary(pattern, guidanceSet, "outer_boundary");
            UpdateGuidanceBoundary(pattern, guidanceSet, "inner_boundary");
        }

        /// <summary>
        /// Type tests run in a fixed order and the first match wins; any other pattern type yields
        /// UNKNOWN, which WriteFieldGuidanceSet skips.
        /// </summary>
        private static TMXGuidanceType GetGuidanceType(Pattern pattern)
        {
            if (pattern is ABLine)
                return TMXGuidanceType.STRAIGHT_AB;

            if (pattern is Headland)
                return TMXGuidanceType.HEADLAND;

            if (pattern is Curve)
                return TMXGuidanceType.CURVE;

            if (pattern is Pivot)
                return TMXGuidanceType.PIVOT;

            return TMXGuidanceType.UNKNOWN;
        }

        /// <summary>
        /// Pairs each pattern type with its line type and geometry. Pivot reads its line from the
        /// named property key and is written as a polyline; unknown types give UNDEFINED and null
        /// geometry.
        /// </summary>
        private static IGeometry GetGuidanceGeometry(Pattern pattern, out TMXGuidanceLineType lineType)
        {
            switch (pattern)
            {
                case ABLine abLine:
                    lineType = TMXGuidanceLineType.STRAIGHT;
                    return abLine.ToLine();
                case Headland headland:
                    lineType = TMXGuidanceLineType.POLYGON;
                    return headland.ToLine();
                case Curve curve:
                    lineType = TMXGuidanceLineType.POLYLINE;
                    return curve.ToLine();
                case Pivot pivot:
                    lineType = TMXGuidanceLineType.POLYLINE;
                    return pivot.ToLine("Brimeto_OriginalPoints");
                default:
                    lineType = TMXGuidanceLineType.UNDEFINED;
                    return null;
            }
        }

        /// <summary>
        /// Copies the pattern's deleted flag and update time onto the field boundary that the
        /// guidance set references, but only when the pattern has an update time and the boundary
        /// is not newer. Example: boundary modified 10:00 and pattern updated 11:00 gives a
        /// boundary modified 11:00; a boundary modified 12:00 is left as is. Equal times still
        /// update, since the check is strict.
        /// </summary>
        private static void UpdateGuidanceBoundary(Pattern pattern, XElement guidanceSet, string elementName)
        {
            if (pattern.UpdatedUTC == null)
                return;

            var boundaryElement = guidanceSet.Element(elementName);
            var boundaryUuid = boundaryElement?.GuidAttribute("uuid");
            if (boundaryUuid == null)
                return;

            // The referenced boundary is looked up among the boundaries of the whole field
            // document, so it only resolves once the guidance set sits inside that document.
            var boundary = guidanceSet.Document
                ?.Root?.Element("boundaries")
                ?.Elements("boundary")
                .FirstOrDefault(o => o.GuidAttribute("uuid") == boundaryUuid);

            if (boundary == null)
                return;

            if (boundary.DateTimeElement("modified").ToUniversalTime() > pattern.UpdatedUTC.Value.ToUniversalTime())
                return;

            boundary.SetAttributeValue("isDeleted", pattern.IsDeleted);
            boundary.SetElementValue("modified", pattern.UpdatedUTC.Value.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
        }

        /// <summary>
        /// Writes one landmark under an element named after its geometry kind; landmarks with
        /// unsupported geometry are dropped.
        /// </summary>
        private void WriteLandmarkInfo(XElement landmarks, Landmark mark)
        {
            var name = GetElementName(mark.Geometry);
            if (name == null)
                return; // unknown type

            // A landmark without a Guid gets a new random uuid on each export, so it cannot match
            // an element from earlier output.
            var id = mark.Guid ?? Guid.NewGuid();
            var xmark = landmarks.GetElementByUuid(name, id);

            xmark.SetAttributeValue("isDeleted", mark.IsDeleted);
            xmark.SetElementValue("modified", (mark.UpdatedUTC ?? DefaultTime).ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
            xmark.SetElementValueIfNotExists("time", DefaultTime.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
            xmark.SetElementValue("name", mark.Name);
            xmark.SetElementValue("category", TypeToString(mark.Type));
            xmark.SetElementValue("geometry", Helper.ToBase64String(mark.Geometry));
        }

        private void WriteParentInfo(XElement parent, Vehicle vehicle)
        {
            parent.SetAttributeValue("uuid", vehicle.GetUuid());
            parent.SetElementValue("name", vehicle.Name);
        }

        /// <summary>
        /// Polygons and multipolygons both map to area; any geometry other than area, line or point
        /// returns null.
        /// </summary>
        private static string GetElementName(IGeometry geometry)
        {
            if (geometry is Polygon || geometry is MultiPolygon)
                return "area";

            if (geometry is Line)
                return "line";

            if (geometry is Spatial.Point)
                return "point";

            return null;
        }

        /// <summary>
        /// Groups several landmark types under one category each, such as all structures under
        /// OBSTACLE; any type not listed becomes GENERIC.
        /// </summary>
        private string TypeToString(LandmarkType type)
        {
            switch (type)
            {
                case LandmarkType.Burnedarea:
                case LandmarkType.Tank:
                case LandmarkType.House:
                case LandmarkType.Outbuilding:
                case LandmarkType.Utilitypole:
                case LandmarkType.Building:
                case LandmarkType.Obstacle:
                    return "OBSTACLE";
                case LandmarkType.Pest:
                case LandmarkType.PestObservation:
                    return "PEST";
                case LandmarkType.Weed:
                    return "WEED";
                case LandmarkType.Hole:
                    return "HOLE";
                case LandmarkType.Gate:
                    return "GATE";
                case LandmarkType.Riser:
                    return "RISER";
                case LandmarkType.Well:
                    return "WELL";
                case LandmarkType.Insect:
                    return "INSECT";
                case LandmarkType.Rock:
                    return "ROCK";
                default:
                    return "GENERIC";
            }
        }

        /// <summary>
        /// Replaces each character that Path.GetInvalidFileNameChars reports, a set that depends on
        /// the platform, with an underscore. Example: on a platform where '/' is invalid,
        /// "North/South" becomes "North_South".
        /// </summary>
        internal static string RemoveIllegalCharacters(string fileName)
        {
            return Path.GetInvalidFileNameChars()
                .Aggregate(fileName, (current, c) => current.Replace(c.ToString(), "_"));
        }

        /// <summary>
        /// Creates the Prescriptions subfolder if needed and returns its path for the prescription
        /// export.
        /// </summary>
        private static string CreateRxFolder(string path)
        {
            var rxPath = Path.Combine(path, "Prescriptions");
            if (!Directory.Exists(rxPath))
                Directory.CreateDirectory(rxPath);
            return rxPath;
        }

        private static TMXMaterialRateUnit GetMaterialRateUnit(Product product, UnitSystem unitSystem, out double conversion)
        {
            // The rate conversion starts at 10000 square metres per hectare. Seed multiplies it by
            // 0.001, so a rate of 3.5 is written as 35. Ounces multiply it by 1.216, giving 12160,
            // which the material reader divides back.
            conversion = M2perHA;

            if (product.Form == ProductForm.CropSeed)
                conversion *= 0.001;
            else if (product.Units == Units.T_fl_oz)
                conversion *= 1.216;

            // A rate unit stored in the product properties overrides the lookup below, but the
            // conversion has already been fixed from form and units above.
            if (product.Properties.TryGetValue("TmxMaterialRateUnit", out TMXMaterialRateUnit rateUnit))
                return rateUnit;

            switch (product.Units)
            {
                case Units.Kernels: //1,000's of Seeds/Kernel/Seedlings per <unit system>
                case Units.Seedlings:
                    return unitSystem == UnitSystem.Imperial ? TMXMaterialRateUnit.KILOSEEDS_PER_ACRE : TMXMaterialRateUnit.KILOSEEDS_PER_HECTARE;
                case Units.Spores:  //Spores per <per unit system> (assumption) - per unit is same as other dry products
                    return unitSystem == UnitSystem.Imperial ? TMXMaterialRateUnit.BUSHELS_PER_ACRE : TMXMaterialRateUnit.BUSHELS_PER_HECTARE;
                case Units.Bushel:  //Bushels per acre (only metric)
                    return TMXMaterialRateUnit.BUSHELS_PER_ACRE;
                case Units.Pounds:  //Pounds per acre
                    return product.Form == ProductForm.Anhydrous ? TMXMaterialRateUnit.ANHYDROUS_POUNDS_PER_ACRE : TMXMaterialRateUnit.POUNDS_PER_ACRE;
                case Units.LBS: //Pounds (assumption) per <unit system>
                case Units.Kilograms:
                    {
                        if (unitSystem == UnitSystem.Imperial)
                            return product.Form == ProductForm.Anhydrous ? TMXMaterialRateUnit.ANHYDROUS_POUNDS_PER_ACRE : TMXMaterialRateUnit.POUNDS_PER_ACRE;
                        else
                            return product.Form == ProductForm.Anhydrous ? TMXMaterialRateUnit.ANHYDROUS_KILOGRAMS_PER_HECTARE : TMXMaterialRateUnit.KILOGRAMS_PER_HECTARE;
                    }
                case Units.Gallons: //Gallons per acre (only imperial)
                    return TMXMaterialRateUnit.GALLONS_PER_ACRE;
                case Units.Liters:  //Liters (assumption) per <unit system>
                case Units.Modules:
                    return unitSystem == UnitSystem.Imperial ? TMXMaterialRateUnit.GALLONS_PER_ACRE : TMXMaterialRateUnit.LITERS_PER_HECTARE;
                case Units.UnitN:   //Units (formerly CPC when UnitN didn't exist) or N (as of API 4.17) (assumption) - this is actually NPK, so add N_ to this
                case Units.N:       //N (assumption)
                    {
                        if (unitSystem == UnitSystem.Imperial)
                        {
                            return TMXMaterialRateUnit.NITROGEN_POUNDS_PER_ACRE;
                        }
                        return TMXMaterialRateUnit.NITROGEN_KILOGRAMS_PER_HECTARE;
                    }
                // Products whose units are not matched above fall back to a unit chosen from the
                // product form and unit system.
                default: //None or something else
                    switch (product.Form)
                    {
                        case ProductForm.Anhydrous:
                            return unitSystem == UnitSystem.Imperial ? TMXMaterialRateUnit.ANHYDROUS_POUNDS_PER_ACRE : TMXMaterialRateUnit.ANHYDROUS_KILOGRAMS_PER_HECTARE;
                        case ProductForm.Dry:
                            return unitSystem == UnitSystem.Imperial ? TMXMaterialRateUnit.POUNDS_PER_ACRE : TMXMaterialRateUnit.KILOGRAMS_PER_HECTARE;
                        case ProductForm.Liquid:
                            return unitSystem == UnitSystem.Imperial ? TMXMaterialRateUnit.GALLONS_PER_ACRE : TMXMaterialRateUnit.LITERS_PER_HECTARE;
                        case ProductForm.CropSeed:
                            return unitSystem == UnitSystem.Imperial ? TMXMaterialRateUnit.KILOSEEDS_PER_ACRE : TMXMaterialRateUnit.KILOSEEDS_PER_HECTARE;
                        default:    //Some kind of unknown unit.
                            return unitSystem == UnitSystem.Imperial ? TMXMaterialRateUnit.POUNDS_PER_ACRE : TMXMaterialRateUnit.KILOGRAMS_PER_HECTARE;
                    }
            }
        }

        /// <summary>
        /// Anhydrous form wins over everything. Chemicals with an unlisted type and seeds with an
        /// unlisted or missing crop fall through to the later checks and end as OTHER unless
        /// matched there.
        /// </summary>
        private static TMXMaterialClass GetProductClass(Product product)
        {
            if (product.Form == ProductForm.Anhydrous)
                return TMXMaterialClass.ANHYDROUS;

            if (product is Chemical chem)
            {
                switch (chem.Type)
                {
                    case ChemicalType.Adjuvant:
                        return TMXMaterialClass.ADJUVANT;
                    case ChemicalType.Fungicide:
                        return TMXMaterialClass.FUNGICIDE;
                    case ChemicalType.GrowthRegulator:
                        return TMXMaterialClass.GROWTH_REGULATOR;
                    case ChemicalType.Herbicide:
                        return TMXMaterialClass.HERBICIDE;
                    case ChemicalType.Insecticide:
                        return TMXMaterialClass.INSECTICIDE;
                    case ChemicalType.Nematicide:
                        return TMXMaterialClass.NEMATICIDE;
                    case ChemicalType.Other:
                        return TMXMaterialClass.OTHER;
                    case ChemicalType.Rodenticide:
                        return TMXMaterialClass.RODENTICIDE;
                }
            }

            if (product is Seed seed && seed.Crop?.MasterCrop != null)
            {
                switch (seed.Crop.MasterCrop)
                {
                    case MasterCrop.Barley:
                        return TMXMaterialClass.BARLEY;
                    case MasterCrop.Bean:
                        return TMXMaterialClass.BEANS_DRY;
                    case MasterCrop.Canola:
                        return TMXMaterialClass.CANOLA;
                    case MasterCrop.Corn:
                        return TMXMaterialClass.CORN;
                    case MasterCrop.CornSeed:
                        return TMXMaterialClass.CORN_SEED;
                    case MasterCrop.Cotton:
                        return TMXMaterialClass.COTTON;
                    case MasterCrop.Millet:
                        return TMXMaterialClass.MILLET;
                    case MasterCrop.Oat:
                        return TMXMaterialClass.OATS;
                    case MasterCrop.Peanut:
                        return TMXMaterialClass.PEANUTS;
                    case MasterCrop.Potatoes:
                        return TMXMaterialClass.POTATOES;
                    case MasterCrop.Rice:
                        return TMXMaterialClass.RICE;
                    case MasterCrop.Ryegrass:
                        return TMXMaterialClass.RYE;
                    case MasterCrop.Sorghum:
                        return TMXMaterialClass.SORGHUM_GRAIN;
                    case MasterCrop.Soybeans:
                        return TMXMaterialClass.SOYBEANS;
                    case MasterCrop.SugarBeets:
                        return TMXMaterialClass.SUGAR_BEETS;
                    case MasterCrop.Sunflower:
                        return TMXMaterialClass.SUNFLOWERS;
                    case MasterCrop.Wheat:
                        return TMXMaterialClass.WHEAT;
                }
            }

            if (product is Fertilizer)
                return TMXMaterialClass.FERTILIZER_LIME;

            if (product is Manure)
                return TMXMaterialClass.MANURE;

            if (product is Water)
                return TMXMaterialClass.WATER;

            return TMXMaterialClass.OTHER;
        }

        private static TMXMaterialType GetProductType(Product product)
        {
            // The form is checked before the product type, so a Seed with Dry form is written as
            // GRANULAR_SEED by the form rule, and any other dry product as GRANULAR_FERTILIZER.
            if (product.Form == ProductForm.Anhydrous)
                return TMXMaterialType.ANHYDROUS;

            if (product.Form == ProductForm.Dry && product is Seed)
                return TMXMaterialType.GRANULAR_SEED;

            if (product.Form == ProductForm.Liquid)
                return TMXMaterialType.LIQUID;

            if (product.Form == ProductForm.CropSeed)
                return TMXMaterialType.ROW_CROP_SEED;

            if (product is Seed)
                return TMXMaterialType.GRANULAR_SEED;

            return TMXMaterialType.GRANULAR_FERTILIZER;
        }

        /// <summary>
        /// Base for raw-backed resources: when no bytes are passed, the byte[] stored under the
        /// property "tmx_xml_rawFile" is used, and any other value type counts as none. The uuid,
        /// isDeleted, name and modified values are set before writeContents runs, so the callback
        /// can add to or override them.
        /// </summary>
        private void WriteRawResource<T>(
            string path,
            string rootName,
            Guid uuid,
            T obj,
            byte[] bytes,
            Source source,
            Func<T, DateTime?> modifiedUtcAccessor,
            Action<XElement> writeContents) where T : BaseObject
        {
            if (bytes == null)
                bytes = obj.Properties.FirstOrDefault(o => o.Key == "tmx_xml_rawFile").Value as byte[];

            WriteFile(path, uuid, obj.Name, source, WriteRawXml(rootName, bytes, (root) =>
            {
                root.SetAttributeValue("uuid", uuid.ToString());
                root.SetAttributeValue("isDeleted", obj.IsDeleted);
                root.SetElementValue("name", obj.Name);
                // Fallback chain: the accessor's value, then the object's UpdatedUTC, then the
                // epoch.
                var modified = modifiedUtcAccessor?.Invoke(obj) ?? obj.UpdatedUTC ?? DefaultTime;
                root.SetElementValue("modified", modified.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"));
                writeContents(root);
            }));
        }

        /// <summary>
        /// Returns a deferred writer so parsing happens only when WriteFile supplies the XmlWriter.
        /// The stored payload, gzip or plain, is reused when it parses and its root name matches;
        /// otherwise an empty root is created. Elements in a reused document that the callback does
        /// not touch are written back unchanged.
        /// </summary>
        private static Action<XmlWriter> WriteRawXml(string rootName, byte[] bytes, Action<XElement> writeContents)
        {
            return (xwriter) =>
            {
                XDocument doc = null;
                if (bytes != null)
                {
                    try
                    {
                        using (var stream = GetRawStream(bytes))
                        {
                            doc = XDocument.Load(stream);
                            // A payload with another root name, for example a vehicle document
                            // stored on a field, is discarded rather than merged.
                            if (doc.Root?.Name != rootName)
                                doc = null;
                        }
                    }
                    catch (Exception)
                    {
                        //Ignore file.
                    }
                }

                if (doc == null)
                    doc = new XDocument(new XElement(rootName));

                writeContents(doc.Root);
                doc.WriteTo(xwriter);
            };
        }

        /// <summary>
        /// Every resource file passes through here, so the Context setting decides the output
        /// format of all of them.
        /// </summary>
        private void WriteFile(string path, Guid uuid, string name, Source source, Action<XmlWriter> writeContents)
        {
            //TAM wants uncompressed and unencrypted files.
            if (Context == "TAM")
            {
                var xmlWriterSettings = new XmlWriterSettings
                {
                    //Omit Byte Order Mark
                    Encoding = new UTF8Encoding(false)
                };

                using (XmlWriter xwriter = XmlWriter.Create(path, xmlWriterSettings))
                {
                    writeContents(xwriter);
                }
            }
            else
            {
                // File.Create replaces any existing file. The zip holds a manifest.xml and an
                // entry named after the uuid.
                using (var archive = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
                {
                    // The key comes from the resource uuid through Helper.GetKey, and each file
                    // gets its own random IV, which the manifest records.
                    var key = Helper.GetKey(uuid);
                    var iv = new byte[16];
                    using (RandomNumberGenerator csprng = RandomNumberGenerator.Create())
                        csprng.GetBytes(iv);

                    archive.AddXmlEntry("manifest.xml", (xwriter) =>
                    {
                        xwriter.WriteStartDocument();
                        xwriter.WriteStartElement("manifest");
                        xwriter.WriteElementString("name", name);
                        xwriter.WriteElementString("uuid", uuid.ToString());
                        xwriter.WriteStartElement("source");
                        // Without a source the manifest still contains an empty source element.
                        if (source != null)
                        {
                            xwriter.WriteElementString("product", source.DisplayType);
                            xwriter.WriteElementString("serial", source.SerialNumber);
                        }

                        xwriter.WriteEndElement();
                        xwriter.WriteStartElement("key");
                        xwriter.WriteElementString("version", "0");
                        xwriter.WriteElementString("iv", Helper.ByteArrayToString(iv));
                        xwriter.WriteEndElement();
                        xwriter.WriteStartElement("entries");
                        xwriter.WriteElementString("entry", uuid + ".xml.gz.enc");
                        xwriter.WriteEndElement();
                        xwriter.WriteEndElement();
                        xwriter.WriteEndDocument();
                    });

                    // Receives the same key and IV that the manifest records.
                    archive.AddGzEncXmlEntry($"{uuid}.xml.gz.enc", key, iv, writeContents);
                }
            }
        }

        /// <summary>
        /// Detects gzip by the two-byte gzip header 0x1f 0x8b and wraps the bytes in a
        /// decompressing stream; anything else is read as plain XML.
        /// </summary>
        private static Stream GetRawStream(byte[] bytes)
        {
            var stream = new MemoryStream(bytes);
            if (bytes.Length > 2 && bytes[0] == 0x1f && bytes[1] == 0x8b)
                return new GZipStream(stream, CompressionMode.Decompress);

            return stream;
        }
    }

}
