/*
 * Reads a vehicle document. It uses parentUuid, or else the document uuid, as the key, and reuses
 * or creates the Vehicle under that key. Only when parentUuid exists does it add a VehicleProfile
 * with the compressed document. Errors are logged and rethrown.
 */
using System;
using Brimeto.Ag.FarmModel.Extensions;
using System.Linq;

namespace Brimeto.Ag.FarmModel.TMX
{
    internal class TMXVehicleFile : TMXFile
    {
        public TMXVehicleFile(string fileName)
            : base(fileName)
        {
        }

		public override void Read(Summary summary)
		{
			 try
			{
				using (TMXManifest manifest = OpenManifest())
				{
					var root = manifest.DocumentRoot;
					// A document with no root adds nothing and logs nothing.
					if (root == null)
						return;
					var type = root.EnumElement<TMXVehicleType>("type");
					// Profiles from documents with the same parentUuid gather under one Vehicle,
					// whose name and type come from the first document read.
					var vehicleKey = root.NullableGuidElement("parentUuid")?.ToString() ?? UUID;
					var vehicle = summary.Vehicles.FirstOrDefault(o => o.Key == vehicleKey);
					if (vehicle == null)
					{
						vehicle = new Vehicle(vehicleKey)
						{
							Name = Name,
							Guid = root.NullableGuidElement("parentUuid"),
							Type = GetVehicleType(type)
						};
						summary.Vehicles.Add(vehicle);
					}

					//we may not have a valid guid for the vehicle
					if (root.NullableGuidElement("parentUuid").HasValue)
						vehicle.Profiles.Add(new VehicleProfile(UUID)
						{
							Name = Name,
							Guid = UUID.ToGuid(),
							IsDeleted = root.BoolAttribute("isDeleted"),
							UpdatedUTC = root.NullableDateTimeElement("modified"),
							VehicleType = root.StringElement("type"),
							Manufacturer = root.StringElement("manufacturer"),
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
					Message = "There was an error processing the .agv file"
				});
				throw;
			}
		}

        /// <summary>
        /// Maps several source types onto one model type; RICE_TRANSPLANTER and any unlisted value
        /// both give Unknown.
        /// </summary>
        private VehicleType GetVehicleType(TMXVehicleType type)
        {
            switch (type)
            {
                case TMXVehicleType.TRACTOR_4WD:
                case TMXVehicleType.TRACTOR_TRACKED:
                case TMXVehicleType.TRACTOR_2WD_MFWD:
                    return VehicleType.Tractor;

                case TMXVehicleType.COMBINE:
                case TMXVehicleType.HARVESTER:
                    return VehicleType.Harvester;

                case TMXVehicleType.FLOATER:
                case TMXVehicleType.SPRAYER:
                    return VehicleType.Sprayer;

                case TMXVehicleType.RICE_TRANSPLANTER:
                    return VehicleType.Unknown;

                case TMXVehicleType.TRUCK:
                    return VehicleType.Truck;

                case TMXVehicleType.OTHER:
                    return VehicleType.Other;

                default:
                    return VehicleType.Unknown;
            }
        }
    }
}
