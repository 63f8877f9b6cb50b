using System;
using System.Linq;
using Brimeto.Ag.FarmModel.Extensions;
using Brimeto.Ag.FarmModel.Spatial;

namespace Brimeto.Ag.FarmModel.Guidance
{
    public class Pivot : Pattern
    {
        public Pivot(string key) : base(key)
        {
        }

        public Point Center { get; set; }
        public double Radius { get; set; }

        /// <summary>
        /// The Line kept under the property key, else 36 points around the circle, open so that
        /// its first, middle and last points give the centre back.
        /// </summary>
        public Line ToLine(string key)
        {
            if (Properties.TryGetValue(key, out Line line))
                return line;

            return new Line(Enumerable.Range(0, 36).Select(i => new Point(
                Center.X + Radius * Math.Cos(i * Math.PI / 18),
                Center.Y + Radius * Math.Sin(i * Math.PI / 18))));
        }
    }
}
