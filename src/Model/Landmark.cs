using Brimeto.Ag.FarmModel.Spatial;

namespace Brimeto.Ag.FarmModel
{
    public class Landmark : BaseObject
    {
        public Landmark(string key) : base(key)
        {
        }

        public LandmarkType Type { get; set; }
        public IGeometry Geometry { get; set; }

        /// <summary>
        /// OtherArea is the type the field reader gives generic boundaries, so the writer writes
        /// such landmarks back as boundaries.
        /// </summary>
        public bool IsBoundary() => Type == LandmarkType.OtherArea;
    }
}
