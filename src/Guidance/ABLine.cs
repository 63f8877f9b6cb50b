/*
 * A guidance pattern set by two points, A and B; ToLine gives a two-point Line from A to B.
 */
using Brimeto.Ag.FarmModel.Spatial;

namespace Brimeto.Ag.FarmModel.Guidance
{
    public class ABLine : Pattern
    {
        public ABLine(string key) : base(key)
        {
        }

        public Point A { get; set; }
        public Point B { get; set; }

        public Line ToLine() => new Line { A, B };
    }
}
