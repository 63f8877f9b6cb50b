/*
 * A 2-D point with settable X and Y; the parameterless constructor leaves both at 0.
 */
namespace Brimeto.Ag.FarmModel.Spatial
{
    public class Point : IGeometry
    {
        public Point()
        {
        }

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }
    }
}
