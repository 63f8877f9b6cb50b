/*
 * Reads one task archive into the shared Summary as a Task with one Session per supplement entry.
 * The constructor looks up the matching field file among the other files and records client, farm,
 * field and start time, relying on FieldUUID and StartDate, which only LoadInfo sets. Read stores
 * the Summary, builds the Task, and hands each session document to ReadSession. ReadSession
 * resolves operator, vehicle and implement, then turns area, line and point layers into DataSets
 * whose samples come from ReadSampleValues. Sensors are shared across the whole file through a key
 * cache.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Brimeto.Ag.FarmModel.Extensions;

#endregion

namespace Brimeto.Ag.FarmModel.TMX
{
  internal class TMXTaskFile : TMXFile
  {
    /// <summary>
    /// Caches sensors by key across every session and layer of this file, so one key yields one
    /// Sensor instance; applied-rate keys carry a dataset suffix, so each layer gets its own rate
    /// sensor.
    /// </summary>
    private readonly Dictionary<string, Sensor> _sensors = new Dictionary<string, Sensor>();
    /// <summary>
    /// Assigned at the start of Read; ReadSession, ReadLayerProduct and ReadSampleValues
    /// dereference it, so they only work after Read has run.
    /// </summary>
    private Summary _summary;

    public TMXTaskFile(string fileName, IEnumerable<TMXFile> otherFiles) : base(fileName)
    {
      // No matching UUID leaves field null and the four properties get null values; a match that
      // is not a TMXFieldFile makes the cast throw.
      var field = (TMXFieldFile) otherFiles.FirstOrDefault(o => o.UUID == FieldUUID);
      Properties.Add("Client", field?.ClientName);
      Properties.Add("Farm", field?.FarmName);
      Properties.Add("Field", field?.Name);
      Properties.Add("StartTime", StartDate);
    }

    private string FieldUUID { get; set; }
    private DateTime StartDate { get; set; }

    /// <summary>
    /// Reads the field UUID from fields/field and the start time from the time element of the
    /// manifest root.
    /// </summary>
    protected override void LoadInfo(TMXManifest manifest)
    {
      FieldUUID = _xml.GetValue(manifest.DocumentRoot, "fields", "field");
      StartDate = _xml.GetValue(manifest.DocumentRoot, "time").ToDateTime();
    }

    public override void Read(Summary summary)
    {
      // Stored before any parsing so the helper methods can resolve operators, vehicles,
      // implements and products.
      _summary = summary;
      try
      {
        using (var manifest = OpenManifest())
        {
          var taskElement = manifest.DocumentRoot;

          var task = new Task(UUID) {Name = Name, Guid = UUID.ToGuid()};

          // Uses the same time element that LoadInfo reads for StartDate.
          task.UpdatedUTC = (taskElement.Element("time")?.Value).ToDateTime();
          // Matches a summary field whose key equals FieldUUID; if none matches, the task has no
          // field.
          task.Field = summary.Fields.FirstOrDefault(f => f.Key == FieldUUID);
          // The operation property may hold a name or a numeric code; GetOperationType accepts
          // both.
          task.Type = GetOperationType(taskElement.XPathSelectElement("properties/property[@name=\"operation\"]")?.Value);
          // If the property is missing, the null-conditional chain stops and WorkOrderGuid stays
          // null.
          task.WorkOrderGuid = taskElement.XPathSelectElement("properties/property[@name=\"work_order_uuid\"]")?.Value.ToGuid();

          // Each supplement entry is a separate XML document describing one session.
          foreach (var entry in manifest.GetSupplementEntries())
          {
            var session = manifest.OpenEntryXML(entry).Root;
            ReadSession(task, session);
          }

          // The task is added only after every session parsed; any exception skips this and
          // reaches the catch.
          summary.Tasks.Add(task);
        }
      }
      catch (Exception ex)
      {
        // Trims the logged path to start at AgData, matched case-insensitively, e.g.
        // C:\x\agdata\t.agt is logged as agdata\t.agt; without a match the full name is kept.
        var i = FileName.IndexOf("AgData", 0, StringComparison.InvariantCultureIgnoreCase);
        summary.LogMessages.Add(new LogMessage
        {
          StatusCode = StatusCode.Error,
          Message = "There was an error processing the .agt file",
          FileName = i >= 0 ? FileName.Substring(i) : FileName,
          Exception = ex
        });
        // Rethrows after logging, so callers still see the failure and the original stack.
        throw;
      }
    }

    private void ReadSession(Task task, XElement root)
    {
      // UpdatedUTC is taken from the end element, the same as EndUTC.
      var session = new Session(root.Attribute("uuid")?.Value)
      {
        Name = _xml.GetValue(root, "name"),
        Guid = root.Attribute("uuid")?.Value.ToGuid(),
        StartUTC = _xml.GetValue(root, "start").ToDateTime(),
        EndUTC = _xml.GetValue(root, "end").ToDateTime(),
        UpdatedUTC = _xml.GetValue(root, "end").ToDateTime()
      };

      var operatorUuid = _xml.GetValue(root, "operator").ToGuid();
      // Requires HasValue because two null Guids compare equal, which would otherwise match an
      // operator without a Guid when the session has no operator.
      var oper = _summary.Operators.WithDeleted(true).FirstOrDefault(o => o.Guid.HasValue && o.Guid == operatorUuid);
      if (oper != null) session.Operators.Add(new OperatorUse {Operator = oper});

      var vehicleUuid = _xml.GetValue(root, "vehicle");
      // A vehicle matches by its own key or by the key of any of its profiles; the implement
      // lookup below follows the same rule.
      var vehicle = _summary.Vehicles.WithDeleted(true).FirstOrDefault(o => o.Key == vehicleUuid || o.Profiles.Any(p => p.Key == vehicleUuid));
      if (vehicle != null) session.Vehicles.Add(new VehicleUse {Vehicle = vehicle});

      var implementUuid = _xml.GetValue(root, "implement");
      var implement = _summary.Implements.WithDeleted(true).FirstOrDefault(o => o.Key == implementUuid || o.Profiles.Any(p => p.Key == implementUuid));
      if (implement != null) session.Implements.Add(new ImplementUse {Implement = implement});

      // A missing data element becomes an empty one, so every layer lookup yields nothing and the
      // session gets no datasets.
      var data = root.Element("data") ?? new XElement("data");

      // GetLayers returns null only for unknown types, so these three calls never pass null to
      // AddRange.
      session.DataSets.AddRange(ConvertLayerObject(data, session, "area"));
      session.DataSets.AddRange(ConvertLayerObject(data, session, "line"));
      session.DataSets.AddRange(ConvertLayerObject(data, session, "point"));

      task.Sessions.Add(session);
    }

    private IEnumerable<DataSet> ConvertLayerObject(XElement data, Session session, string type)
    {
      var layers = GetLayers(data, type);
      if (layers == null)
        return null;

      var result = new List<DataSet>();

      foreach (var layer in layers)
      {
        var product = ReadLayerProduct(layer);
        session.Products.GetOrAdd(product);

        // Every dataset is named Coverage; its properties are the layer's named property elements
        // as raw strings.
        var set = new DataSet(layer.Attribute("uuid")?.Value) {Guid = layer.Attribute("uuid")?.Value.ToGuid(), Name = "Coverage", Properties = ReadDataSetProperties(layer)};

        var units = Units.None;
        // These units serve as a fallback in ReadSampleValues, used for applied-rate sensors only
        // when the layer has no resolved product.
        if (set.Properties.TryGetValue("prescription_column_units", out string rxUnitValue) && Enum.TryParse(rxUnitValue, out TMXMaterialRateUnit rxUnit)) units = Helper.GetProductUnits(rxUnit, TMXMaterialType.UNKNOWN);

        using (var builder = set.Samples.Open())
        {
          // Each child element named like the layer type (area, line or point) becomes one sample.
          foreach (var area in layer.Elements(type))
          {
            var sensors = ReadSampleValues(area, set, product?.Product, units);

            // Samples with no parsable values are dropped, though their sensor uses stay on the
            // dataset.
            if (sensors.Count <= 0) continue;

            builder.Add(new SampleBuilder
            {
              CreatedUTC = area.DateTimeElement("time"),
              Guid = area.GuidAttribute("uuid"),
              Geometry = Helper.ParseGeometry(area.StringElement("geometry")),
              SampleValues = sensors
            });
          }
        }

        // Layers that produced no samples are left out of the result.
        if (set.Samples.Count > 0) result.Add(set);
      }

      return result;
    }

    private IEnumerable<XElement> GetLayers(XElement data, string type)
    {
      switch (type)
      {
        case "area": return data.Elements("area_layer");
        case "line": return data.Elements("line_layer");
        case "point": return data.Elements("point_layer");
      }

      return null;
    }

    private ProductUse ReadLayerProduct(XContainer layer)
    {
      // The layer's material_uuid property is looked up as a product key in the summary.
      var materialProperty = layer?.Element("properties")?.Elements("property").FirstOrDefault(o => o.Attribute("name")?.Value == "material_uuid");
      if (materialProperty == null) return null;

      // An unknown material gives no product; the layer is still read, its rate values just carry
      // no product.
      var product = _summary.Products.FirstOrDefault(p => p.Key == materialProperty.Value);
      if (product == null)
        return null;

      return new ProductUse {Product = product};
    }

    private List<SampleValueBuilder> ReadSampleValues(XContainer area, DataSet dataset, Product product, Units rxUnit)
    {
      var result = new List<SampleValueBuilder>();
      // A sample without properties yields an empty list, which ConvertLayerObject then skips.
      var sensorValues = area.Element("properties")?.Elements("property") ?? Enumerable.Empty<XElement>();
      foreach (var sensorValue in sensorValues)
      {
        var sensorKey = sensorValue.Attribute("name")?.Value;
        var sensorType = GetSensorType(sensorKey);

        // Suffixing with the dataset key, e.g. applied_rate_L1 for dataset L1, keeps rates of
        // different layers and products in separate sensors.
        if (sensorType == SensorType.AppliedRate)
          sensorKey += "_" + dataset.Key;

        // Reuses the sensor use already on this dataset; otherwise the cached or newly created
        // sensor is attached once.
        var use = dataset.SensorUses.FirstOrDefault(o => o.Sensor.Key == sensorKey);

        if (use == null)
        {
          if (!_sensors.TryGetValue(sensorKey, out var sensor))
          {
            // Only unrecognized keys get a name, the raw key itself.
            var name = sensorType == SensorType.UnknownSensor ? sensorKey : null;
            Units? units = null;
            if (sensorType == SensorType.AppliedRate)
              units = Helper.GetProductRateUnits(product?.Units ?? rxUnit);
            sensor = Sensor.CreateSensor(sensorKey, sensorType, units, name);
            _sensors.Add(sensorKey, sensor);
          }

          use = new SensorUse {Sensor = sensor};
          dataset.SensorUses.Add(use);
        }

        // Values that fail to parse, or are NaN or infinite, are skipped; NumberStyles.Any with
        // the invariant culture also accepts forms such as thousands separators.
        if (double.TryParse(sensorValue.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out var val) && !double.IsNaN(val) && !double.IsInfinity(val))
        {
          var sample = new SampleValueBuilder
          {
            SensorUseValue = new SensorUseValueBuilder
            {
              Value = val,
              SensorUse = use
            }
          };
          // Worked example: a value of 100 on a kgPha sensor is stored as 10, while 200 on any
          // other unit is stored as 0.02.
          if (sensorType == SensorType.AppliedRate)
          {
            sample.Product = product;
            //RxRate unit is in kg/ha or lb/ac, adjust back to /m2 as the system uses SI.

            if (use.Sensor.Units == Units.kgPha)
              sample.SensorUseValue.Value *= 0.1;
            else
              sample.SensorUseValue.Value *= 0.0001;
          }

          result.Add(sample);
        }
      }

      return result;
    }

    /// <summary>
    /// Unlisted keys, including a missing (null) name, map to UnknownSensor.
    /// </summary>
    private static SensorType GetSensorType(string key)
    {
      switch (key)
      {
        case "applied_rate": return SensorType.AppliedRate;
        case "moisture": return SensorType.Moisture;
        case "hdop": return SensorType.RelativePositionAccuracy;
        case "vdop": return SensorType.AltitudeAccuracy;
        case "pos_quality": return SensorType.PositionQuality;
        case "speed": return SensorType.GroundSpeed;
        case "xte": return SensorType.CrossTrackError;
        case "nvdi": return SensorType.Nvdi;
        case "population": return SensorType.EstimatedPlantPopulation;
        case "singulation": return SensorType.EstimatedPlantSpacingIndex;
        case "skip_ratio": return SensorType.EstimatedPlantSkipRatio;
        case "mult_ratio": return SensorType.EstimatedPlantMultipleRatio;
        case "height": return SensorType.AntennaHeight;
        case "area": return SensorType.TotalArea;
        case "autosteer": return SensorType.DynamicGuidanceState;

        default: return SensorType.UnknownSensor;
      }
    }

    /// <summary>
    /// Property elements without a name attribute are skipped; with no properties element the list
    /// is empty.
    /// </summary>
    private static List<KeyValuePair<string, object>> ReadDataSetProperties(XContainer layer)
    {
      var result = new List<KeyValuePair<string, object>>();
      var props = layer.Element("properties");
      if (props != null)
      {
        result = props.Elements("property")
          .Select(prop => new {prop, name = prop.Attribute("name")})
          .Where(c => c.name != null)
          .Select(c => new KeyValuePair<string, object>(c.name.Value, c.prop.Value))
          .ToList();
      }

      return result;
    }

    /// <summary>
    /// Comparisons are exact and case-sensitive; PLANTING and SEEDING both map to SeedPlant, while
    /// codes 6 to 9, null and anything else give Unknown.
    /// </summary>
    private TaskType GetOperationType(string str)
    {
      var operationType = TaskType.Unknown;

      if (str == "SPREADING" || str == "0")
        operationType = TaskType.Spread;
      else if (str == "SPRAYING" || str == "1")
        operationType = TaskType.Spray;
      else if (str == "PLANTING" || str == "2")
        operationType = TaskType.SeedPlant;
      else if (str == "SEEDING" || str == "3")
        operationType = TaskType.SeedPlant;
      else if (str == "TILLING" || str == "4")
        operationType = TaskType.Tillage;
      else if (str == "HARVESTING" || str == "5")
        operationType = TaskType.Harvest;
      else if (str == "SWATHING" || str == "6")
        operationType = TaskType.Unknown;
      else if (str == "SURFACE_DRAINAGE" || str == "7")
        operationType = TaskType.Unknown;
      else if (str == "SUBSURFACE_DRAINAGE" || str == "8")
        operationType = TaskType.Unknown;
      else if (str == "MAPPING" || str == "9")
        operationType = TaskType.Unknown;

      return operationType;
    }
  }
}
