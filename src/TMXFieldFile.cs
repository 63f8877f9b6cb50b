/*
 * Reads one field document into the shared Summary: it finds or creates the client and farm,
 * builds a Field from the root element, then fills its boundaries, landmarks and guidance groups.
 * The base constructor opens the manifest once to set Name and UUID and call LoadInfo, and Read
 * opens it again. While guidance sets are converted, ToHeadland records headland-to-infill pairs
 * in _headlandInfills. ReadGuidance then puts each complete pair in one group and gives every
 * other pattern a group of its own. Any exception is logged to the summary and then rethrown.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Brimeto.Ag.FarmModel.Extensions;
using Brimeto.Ag.FarmModel.Guidance;
using Brimeto.Ag.FarmModel.Spatial;

namespace Brimeto.Ag.FarmModel.TMX
{
	internal class TMXFieldFile : TMXFile
	{
		#region Private Members

		/// <summary>
		/// Maps a headland pattern's uuid to the uuid of its infill pattern. ToHeadland fills it
		/// during conversion, and ReadGuidance reads it once all guidance sets have been converted.
		/// </summary>
		private readonly Dictionary<string, string> _headlandInfills = new Dictionary<string, string>();

		#endregion Private Members

		#region Constructors

		public TMXFieldFile(string fileName) : base(fileName)
		{
		}

		#endregion Constructors

		#region Public Properties

		public string FarmName { get; set; }

		public string ClientName { get; set; }
		#endregion Public Properties

		#region Overrides

		/// <summary>
		/// Runs from the base constructor, and this dictionary's initializer has already run by
		/// then. The raw values are stored, including the literal "NULL", which Read treats as no
		/// name.
		/// </summary>
		protected override void LoadInfo(TMXManifest manifest)
		{
			//client and farm maybe defined in the field file itself
			ClientName = _xml.GetValue(manifest.DocumentRoot, "client");
			FarmName = _xml.GetValue(manifest.DocumentRoot, "farm");
		}

		public override void Read(Summary summary)
		{
			try
			{
				using (TMXManifest manifest = OpenManifest())
				{
					XElement root = manifest.DocumentRoot;
					var clientName = _xml.GetValue(root, "client");
					// The literal text "NULL" counts as a missing name.
					if (clientName == "NULL")
					{
						clientName = null;
					}
					var farmName = _xml.GetValue(root, "farm");
					if (farmName == "NULL")
					{
						farmName = null;
					}
					// When only one name is given, the other becomes "UNKNOWN", so a named farm
					// always has a client; e.g. farm "North" with no client gives client "UNKNOWN"
					// and farm key "UNKNOWNNorth". With both blank, no client or farm is made and
					// Field.Farm stays null.
					if (string.IsNullOrWhiteSpace(clientName) && !string.IsNullOrWhiteSpace(farmName))
						clientName = "UNKNOWN";
					else if (string.IsNullOrWhiteSpace(farmName) && !string.IsNullOrWhiteSpace(clientName))
						farmName = "UNKNOWN";

					Client client = null;
					if (!string.IsNullOrEmpty(clientName))
					{
						// Clients are keyed by name, so every field file naming the same client
						// shares one Client in the summary.
						client = summary.Clients.FirstOrDefault(o => o.Key == clientName);
						if (client == null)
						{
							client = new Client(clientName) { Name = clientName };
							summary.Clients.Add(client);
						}
					}

					Farm farm = null;
					if (!string.IsNullOrEmpty(farmName))
					{
						// The farm key joins client and farm names with no separator, so "AB"+"C"
						// and "A"+"BC" give the same key; the farm's client tells them apart.
						var farmKey = $"{clientName}{farmName}";
						// A farm is reused only when both the key and the client object match.
						farm = summary.Farms.FirstOrDefault(o => o.Key == farmKey && o.Client == client);
						if (farm == null)
						{
							farm = new Farm(farmKey) { Name = farmName, Client = client };
							summary.Farms.Add(farm);
						}
					}

					// The field key is the document uuid. If ParseGeometry returns null, the Point
					// cast gives a null Origin, but any other geometry type makes the cast throw,
					// which lands in the catch below.
					Field field = new Field(UUID)
					{
						Name = Name,
						Guid = UUID.ToGuid(),
						IsDeleted = (root.Attribute("isDeleted")?.Value).ToBool(),
						UpdatedUTC = _xml.GetValue(root, "modified")?.ToDateTime(),
						Origin = (Point)Helper.ParseGeometry(_xml.GetValue(root, "origin")),
						Farm = farm
					};
					// ReadBoundaries and ReadLandmarks both add to field.Landmarks, so landmarks
					// made from generic boundaries come first in the list.
					ReadBoundaries(root, field);
					ReadLandmarks(root, field);
					ReadGuidance(root, field);
					field.AddRawFileProperty(Name, manifest.Document);
					summary.Fields.Add(field);
				}
			}
			catch (Exception ex)
			{
				// The logged path is cut to start at "AgData", matched case-insensitively, when
				// present; e.g. "C:\data\AgData\f.agf" is logged as "AgData\f.agf".
				var idx = FileName.IndexOf("AgData", 0, StringComparison.InvariantCultureIgnoreCase);
				summary.LogMessages.Add(new LogMessage
				{
					FileName = idx >= 0 ? FileName.Substring(idx) : FileName,
					StatusCode = StatusCode.UnknownError,
					Exception = ex,
					Message = "There was an error processing the .agf file"
				});
				throw;
			}
		}

		/// <summary>
		/// Takes the boundary from field_extent when that is a MultiPolygon. Each generic boundary
		/// entry also becomes an OtherArea landmark, and polygons from every entry except inner
		/// headlands are collected as a fallback boundary.
		/// </summary>
		private static void ReadBoundaries(XElement root, Field field)
		{
			var element = root.Element("field_extent");
			var geometry = Helper.ParseGeometry(element?.Value);
			// An extent of any other geometry type leaves Boundary unset, so the fallback below
			// can still apply.
			if (geometry != null && geometry is MultiPolygon geometryMP)
			{
				field.Boundary = geometryMP;
				field.BoundaryUpdatedUTC = element.NullableDateTimeAttribute("modified");
			}

			MultiPolygon boundariesAsBoundary = new MultiPolygon();
			var boundaries = root.Element("boundaries")?.Elements("boundary");
			if (boundaries != null)
			{
				foreach (var boundaryNode in boundaries)
				{
					var key = boundaryNode.GuidAttribute("uuid");
					var name = boundaryNode.StringElement("name");
					var updatedUTC = boundaryNode.NullableDateTimeElement("modified");
					var deleted = boundaryNode.BoolAttribute("isDeleted");
					var boundaryGeometry = Helper.ParseGeometry(boundaryNode.StringElement("geometry"));
					// Entries whose type is read as GENERIC get a landmark; other types only feed
					// the fallback boundary.
					var boundaryType = boundaryNode.EnumElement("type", TMXBoundaryType.GENERIC);
					if (boundaryType == TMXBoundaryType.GENERIC)
					{
						field.Landmarks.Add(
							new Landmark(key.ToString())
							{
								Guid = key,
								Name = name,
								IsDeleted = deleted,
								UpdatedUTC = updatedUTC,
								Type = LandmarkType.OtherArea,
								Geometry = boundaryGeometry
							});
					}

					// Only single Polygon geometries are merged; other geometry types from a
					// boundary entry are not added.
					if (boundaryGeometry is Polygon polygon && boundaryType != TMXBoundaryType.HEADLANDS_INNER)
					{
						boundariesAsBoundary.Add(polygon);
					}
				}
			}

			//if no field boundary was found, and we find any boundaries, we can consider a boundary
			if (field.Boundary == null && boundariesAsBoundary.Any())
			{
				field.Boundary = boundariesAsBoundary;
				//to identify that this was an artificial boundary (created from boundary blocks to mimic a field boundary)
				field.BoundaryUpdatedUTC = DateTime.MinValue;
			}
		}

		/// <summary>
		/// Every child of landmarks becomes a Landmark whatever its element name, and its timestamp
		/// falls back from modified to time.
		/// </summary>
		private static void ReadLandmarks(XElement root, Field field)
		{
			var landmarks = root.Element("landmarks")?.Elements();
			if (landmarks == null)
				return;

			foreach (var landmark in landmarks)
			{
				var uuid = landmark.StringAttribute("uuid");

				field.Landmarks.Add(new Landmark(uuid)
				{
					Name = landmark.StringElement("name"),
					Guid = uuid.ToGuid(),
					IsDeleted = landmark.BoolAttribute("isDeleted", false),
					UpdatedUTC = landmark.NullableDateTimeElement("modified") ?? landmark.NullableDateTimeElement("time"),
					Type = GetLandmarkType(landmark.StringElement("category")),
					Geometry = Helper.ParseGeometry(landmark.StringElement("geometry"))
				});
			}
		}

		/// <summary>
		/// The match is exact and case-sensitive; any other category, including null, gives
		/// Undefined.
		/// </summary>
		private static LandmarkType GetLandmarkType(string category)
		{
			switch (category)
			{
				case "ROCK":
					return LandmarkType.Rock;
				case "PEST":
					return LandmarkType.PestObservation;
				case "OBSTACLE":
					return LandmarkType.Obstacle;
				default:
					return LandmarkType.Undefined;
			}
		}

		/// <summary>
		/// Sets with no line, no parseable geometry, a non-Line geometry, fewer than two points, or
		/// an unhandled type produce no pattern and are skipped.
		/// </summary>
		private void ReadGuidance(XElement root, Field field)
		{
			//no guidance patterns is okay
			//just skip this step if we didn't find them
			var guidancesets = root.Element("guidance")?.Elements("guidance_set");
			if (guidancesets == null)
				return;

			var patterns = new List<Pattern>();

			foreach (var guidancenode in guidancesets)
			{
				Pattern pattern = null;
				var uuid = guidancenode.Attribute("uuid")?.Value;
				// If parsing fails, type keeps the enum's default value.
				Enum.TryParse(_xml.GetValue(guidancenode, "type"), true, out TMXGuidanceType type);

				var lineElement = guidancenode.Element("line");
				if (lineElement != null)
				{
					var geometry = Helper.ParseGeometry(_xml.GetValue(lineElement, "geometry"));
					if (geometry != null)
					{
						if (geometry is Line line && line.Count >= 2)
						{
							switch (type)
							{
								case TMXGuidanceType.STRAIGHT_AB:
									pattern = ToABLine(uuid, line);
									break;
								case TMXGuidanceType.CURVE:
									pattern = ToCurve(uuid, line);
									break;
								case TMXGuidanceType.PIVOT:
									pattern = ToPivot(uuid, line, guidancenode);
									break;
								case TMXGuidanceType.HEADLAND:
									pattern = ToHeadland(uuid, line, guidancenode);
									break;
							}

							// ToPivot returns null without a center or a pivot_radius, so those
							// sets are dropped here.
							if (pattern != null)
							{
								pattern.Guid = uuid.ToGuid();
								pattern.Name = guidancenode.StringElement("name");
								pattern.IsDeleted = guidancenode.BoolAttribute("isDeleted", false);
								pattern.UpdatedUTC = guidancenode.NullableDateTimeElement("modified") ?? guidancenode.NullableDateTimeElement("time");
								// The same cast rule as the field origin applies: null stays null,
								// and a non-Point geometry throws.
								pattern.Origin = (Point)Helper.ParseGeometry(guidancenode.StringElement("origin"));
								pattern.Algorithm = guidancenode.EnumElement("algorithm", GuidanceAlgorithm.Unknown);

								// Copies the width, operation and shift_distance values onto the
								// pattern under Tmx-prefixed property names.
								pattern.AddProperty<double>(guidancenode, "TmxGuidanceWidth", "width");
								pattern.AddProperty<int>(guidancenode, "TmxGuidanceOperation", "operation");
								pattern.AddProperty<double>(guidancenode, "TmxGuidanceShiftDistance", "shift_distance");

								patterns.Add(pattern);
							}
						}
					}
				}
			}

			//combine the headlands into patterngroups
			//any we miss in this pass we will catch individually afterwards
			foreach (var pair in _headlandInfills)
			{
				// The outer pattern is the headland and the inner one is its infill. The group
				// takes the outer pattern's key and name. If either pattern is missing, neither is
				// removed and both get single groups below.
				var outer = patterns.FirstOrDefault(o => o.Key == pair.Key);
				var inner = patterns.FirstOrDefault(o => o.Key == pair.Value);
				if (outer != null && inner != null)
				{
					field.GuidanceGroups.Add(new PatternGroup(outer.Key)
					{
						Name = outer.Name,
						Patterns = { outer, inner }
					});
					// They are removed so the loop over remaining patterns does not group them
					// again.
					patterns.Remove(outer);
					patterns.Remove(inner);
				}
			}

			//the remaining patterns
			foreach (var pattern in patterns)
				field.GuidanceGroups.Add(new PatternGroup(pattern.Key)
				{
					Name = pattern.Name,
					Patterns = { pattern }
				});
		}

		//assumptions about abline construction
		//a single AB Line is not spec'd to include a middle node (line is a 2 point polyline always)
		//nor the A and B be anything else but the first and last nodes of the line
		private static Pattern ToABLine(string uuid, Line line) => new ABLine(uuid)
		{
			A = line.First(),
			B = line.Last()
		};

		/// <summary>
		/// Copies every point of the line into the curve in order.
		/// </summary>
		private static Pattern ToCurve(string uuid, Line line)
		{
			var curve = new Curve(uuid);
			curve.Points.AddRange(line);
			return curve;
		}

		/// <summary>
		/// The center comes from the line's points and the radius from pivot_radius. The original
		/// points are kept under a property so the source line is not lost.
		/// </summary>
		private static Pattern ToPivot(string uuid, Line line, XElement guidanceSet)
		{
			var center = line.CalculateCenter(out var _);
			if (center == null)
				return null;

			if (!guidanceSet.TryGetPropertyValue("pivot_radius", out double radius))
				return null;

			var pivot = new Pivot(uuid)
			{
				Center = center,
				Radius = radius
			};
			pivot.Properties.Add("Brimeto_OriginalPoints", line);

			return pivot;
		}

		private Pattern ToHeadland(string uuid, Line line, XElement guidanceSet)
		{
			var headland = new Headland(uuid);
			headland.Points.AddRange(line);
			//we don't guard for this property
			headland.NumberOfSwaths = guidanceSet.GetPropertyValue<int>("num_headlands");
			//get the inner swaths and keep track of them
			//we would ideally wait to create reference to inner until we go
			//through the guidancesets, so we get a more robust resilient parser
			var inner = guidanceSet.Element("infill_id");
			// Without an infill_id the headland stands alone and gets its own group.
			if (inner == null)
				return headland;
			var innerUuid = inner.Attribute("uuid")?.Value;
			if (!string.IsNullOrWhiteSpace(innerUuid))
				_headlandInfills.Add(uuid, innerUuid);
			return headland;
		}

		#endregion Overrides
	}
}
