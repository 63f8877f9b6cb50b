/*
 * A guidance pattern that follows a list of points, which ToLine hands to a new Line.
 */
using System.Collections.Generic;
using Brimeto.Ag.FarmModel.Spatial;

namespace Brimeto.Ag.FarmModel.Guidance
{
    public class Curve : Pattern
    {
        public Curve(string key) : base(key)
        {
        }

        public List<Point> Points { get; } = new List<Point>();

        public Line ToLine() => new Line(Points);
    }
}
