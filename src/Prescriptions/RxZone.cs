using Brimeto.Ag.FarmModel.Spatial;

namespace Brimeto.Ag.FarmModel.Shared.Prescriptions
{
    public class RxZone
    {
        /// <summary>
        /// A Polygon or MultiPolygon.
        /// </summary>
        public IGeometry Geometry { get; set; }

        /// <summary>
        /// Rate per square metre.
        /// </summary>
        public double Rate { get; set; }
    }
}
