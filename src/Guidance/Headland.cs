/*
 * A guidance pattern of points along a headland, with an optional number of swaths; ToLine builds
 * a Line from the points.
 */
using System.Collections.Generic;
using Brimeto.Ag.FarmModel.Spatial;

namespace Brimeto.Ag.FarmModel.Guidance
{
    public class Headland : Pattern
    {
        public Headland(string key) : base(key)
        {
        }

        public List<Point> Points { get; } = new List<Point>();
        public int? NumberOfSwaths { get; set; }

        public Line ToLine() => new Line(Points);
    }
}
