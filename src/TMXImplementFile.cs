/*
 * Reads an implement document. Its key is parentUuid when present and otherwise the document uuid.
 * An Implement already in the summary under that key is reused; otherwise one is created from this
 * document's dimensions. Only when parentUuid exists is an ImplementProfile with the compressed
 * document added. Errors are logged and rethrown.
 */
using System;
using Brimeto.Ag.FarmModel.Extensions;
using System.Linq;

namespace Brimeto.Ag.FarmModel.TMX
{
    internal class TMXImplementFile : TMXFile
    {
        #region Constructors

        public TMXImplementFile(string fileName)
            : base(fileName)
        {
        }

        #endregion Constructors

        #region Overrides

        public override void Read(Summary summary)
        {
			try
			{
				using (TMXManifest manifest = OpenManifest())
				{
					var root = manifest.DocumentRoot;
					// Documents sharing a parentUuid collapse into one Implement with one profile
					// each; only the first one read sets the Implement's name and dimensions.
					var implementKey = root.NullableGuidElement("parentUuid")?.ToString() ?? UUID;
					double width = root.DoubleElement("width");
					// The profile's swath width is width minus overlap; e.g. width 12.0 and
					// overlap 0.5 give 11.5.
					double overlap = root.DoubleElement("overlap");

					Implement implement = summary.Implements.FirstOrDefault(o => o.Key == implementKey);
					if (implement == null)
					{
						implement = new Implement(implementKey)
						{
							Name = Name,
							Guid = root.NullableGuidElement("parentUuid"),
							BeaconId = root.StringElement("beaconId"),
							LayoutType = root.StringElement("layout_type"),
							MountType = root.StringElement("mount_type"),
							Width = width,
							Overlap = overlap,
							HitchtoBoom = root.DoubleElement("hitch_to_boom"),
							HitchtoDrag = root.DoubleElement("hitch_to_drag"),
							LROffset = root.DoubleElement("left_right_offset"),
							LRDraft = root.DoubleElement("left_right_draft"),
						};
						// Without parentUuid the key is the document uuid, and no profile is
						// added.
						summary.Implements.Add(implement);
					}

					//we may not have a valid guid for the implement
					if (root.NullableGuidElement("parentUuid").HasValue)
						implement.Profiles.Add(new ImplementProfile(UUID)
						{
							Name = Name,
							Guid = UUID.ToGuid(),
							IsDeleted = root.BoolAttribute("isDeleted"),
							UpdatedUTC = root.NullableDateTimeElement("modified"),
							ApplicationWidth = width,
							SwathWidth = width - overlap,
							OperationType = MapOperationType(root.StringElement("operation_type")),
							LayoutType = root.StringElement("layout_type"),
							Data = manifest.Document.CompressedBytes()
						});
				}
			}
			catch (Exception ex)
			{
				// The logged path starts at "AgData" when that text is found, case-insensitively.
				var idx = FileName.IndexOf("AgData", 0, StringComparison.InvariantCultureIgnoreCase);
				summary.LogMessages.Add(new LogMessage
				{
					FileName = idx >= 0 ? FileName.Substring(idx) : FileName,
					StatusCode = StatusCode.UnknownError,
					Exception = ex,
					Message = "There was an error processing the .agi file"
				});
				throw;
			}
        }

		/// <summary>
		/// Matches exact uppercase names; "TILLING" maps to Tillage, and anything else, including
		/// null, maps to Unknown.
		/// </summary>
		private static OperationType MapOperationType(string operationType)
		{
			switch (operationType)
			{
				case "HARVESTING":
					return OperationType.Harvesting;
				case "PLANTING":
					return OperationType.Planting;
				case "SEEDING":
					return OperationType.Seeding;
				case "SLURRY":
					return OperationType.Slurry;
				case "SPRAYING":
					return OperationType.Spraying;
				case "SPREADING":
					return OperationType.Spreading;
				case "SUBSURFACE_DRAINAGE":
					return OperationType.SubsurfaceDrainage;
				case "SURFACE_DRAINAGE":
					return OperationType.SurfaceDrainage;
				case "SWATHING":
					return OperationType.Swathing;
				case "TILLING":
					return OperationType.Tillage;
				default:
					return OperationType.Unknown;
			}
		}

		#endregion Overrides
	}
}
