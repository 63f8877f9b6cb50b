/*
 * A keyed field with its farm, boundary, landmarks and two lists of guidance pattern groups, plus
 * a way to settle on an origin point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Ag.FarmModel.Guidance;
using Brimeto.Ag.FarmModel.Spatial;

namespace Brimeto.Ag.FarmModel
{
    public class Field : BaseObject
    {
        public Field(string key) : base(key)
        {
        }

        public Point Origin { get; set; }
        public Farm Farm { get; set; }
        public MultiPolygon Boundary { get; set; }
        public DateTime? BoundaryUpdatedUTC { get; set; }
        public BaseObjectCollection<Landmark> Landmarks { get; } = new BaseObjectCollection<Landmark>();
        public List<PatternGroup> GuidanceGroups { get; } = new List<PatternGroup>();
        public List<PatternGroup> MultiSwathGroups { get; } = new List<PatternGroup>();

        /// <summary>
        /// Origin, else the first point of the boundary, else (0, 0); kept as Origin when keep is
        /// set.
        /// </summary>
        public Point GetOrCreateOrigin(bool keep)
        {
            // Takes the boundary's first polygon, then that polygon's outline ring, then the
            // ring's first point; a null or empty level falls through to (0, 0). For example, a
            // boundary of Card.Square(0, 0, 100) gives (0, 0).
            var origin = Origin ?? Boundary?.FirstOrDefault()?.FirstOrDefault()?.FirstOrDefault() ?? new Point(0, 0);
            if (keep)
                Origin = origin;
            return origin;
        }
    }
}
