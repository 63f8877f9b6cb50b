/*
 * Base class of the guidance patterns, giving each one an origin point and an algorithm;
 * GuidanceAlgorithm has a single member, Unknown.
 */
using Brimeto.Ag.FarmModel.Spatial;

namespace Brimeto.Ag.FarmModel.Guidance
{
    /// <summary>
    /// A guidance pattern of a field.
    /// </summary>
    public abstract class Pattern : BaseObject
    {
        protected Pattern(string key) : base(key)
        {
        }

        public Point Origin { get; set; }
        public GuidanceAlgorithm Algorithm { get; set; }
    }

    public enum GuidanceAlgorithm
    {
        Unknown
    }
}
