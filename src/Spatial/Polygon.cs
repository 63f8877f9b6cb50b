using System.Collections.Generic;

namespace Brimeto.Ag.FarmModel.Spatial
{
    /// <summary>
    /// Closed rings; the first is the outline and any others are holes.
    /// </summary>
    public class Polygon : List<Line>, IGeometry
    {
        public Polygon()
        {
        }

        public Polygon(IEnumerable<Line> rings) : base(rings)
        {
        }
    }
}
