using System;
using System.Collections.Generic;

namespace Brimeto.Ag.FarmModel.Spatial
{
    public class Line : List<Point>, IGeometry
    {
        public Line()
        {
        }

        public Line(IEnumerable<Point> points) : base(points)
        {
        }

        /// <summary>
        /// The centre of the circle through the first, middle and last points, and its radius;
        /// null (radius 0) when there are fewer than three points or they lie in a straight line.
        /// </summary>
        public Point CalculateCenter(out double radius)
        {
            radius = 0;
            if (Count < 3)
                return null;

            Point a = this[0], b = this[Count / 2], c = this[Count - 1];
            var d = 2 * (a.X * (b.Y - c.Y) + b.X * (c.Y - a.Y) + c.X * (a.Y - b.Y));
            if (Math.Abs(d) < 1e-12)
                return null;

            double aa = a.X * a.X + a.Y * a.Y, bb = b.X * b.X + b.Y * b.Y, cc = c.X * c.X + c.Y * c.Y;
            var center = new Point(
                (aa * (b.Y - c.Y) + bb * (c.Y - a.Y) + cc * (a.Y - b.Y)) / d,
                (aa * (c.X - b.X) + bb * (a.X - c.X) + cc * (b.X - a.X)) / d);
            radius = Math.Sqrt((a.X - center.X) * (a.X - center.X) + (a.Y - center.Y) * (a.Y - center.Y));
            return center;
        }
    }
}
