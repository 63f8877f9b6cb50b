using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Ag.FarmModel.TMX;
using NetTopologySuite.Features;
using NetTopologySuite.IO.Esri;

namespace Brimeto.Ag.FarmModel.Shared.Prescriptions
{
    public static class RxUtilities
    {
        private const double M2PerHectare = 10000;
        private const double M2PerAcre = 4046.8564224;

        /// <summary>
        /// Writes one shapefile set a work order, named after it with "_" for each character a
        /// file name can't hold: a polygon record a zone, with its rate in a numeric RATE column,
        /// per hectare when metric and per acre when not. Tells log each .shp written; returns
        /// folder.
        /// </summary>
        public static string ExportPrescriptions(IEnumerable<WorkOrder> workOrders, string folder, bool useMetric, Action<string> log)
        {
            var perArea = useMetric ? M2PerHectare : M2PerAcre;
            foreach (var workOrder in workOrders)
            {
                var path = Path.Combine(folder, TMXWriter.RemoveIllegalCharacters(workOrder.Name) + ".shp");
                var features = workOrder.RxMap.Zones.Select(zone =>
                    new Feature(Helper.ToNts(zone.Geometry), new AttributesTable { { "RATE", zone.Rate * perArea } }));
                Shapefile.WriteAllFeatures(features, path);
                log?.Invoke(path);
            }

            return folder;
        }
    }
}
