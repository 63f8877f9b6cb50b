/*
 * A keyed implement: its beacon id, layout and mount as text, its width, overlap and hitch and
 * left-right offsets as numbers, and a keyed collection of ImplementProfile entries.
 */
namespace Brimeto.Ag.FarmModel
{
    public class Implement : BaseObject
    {
        public Implement(string key) : base(key)
        {
        }

        public string BeaconId { get; set; }
        public string LayoutType { get; set; }
        public string MountType { get; set; }
        public double Width { get; set; }
        public double Overlap { get; set; }
        public double HitchtoBoom { get; set; }
        public double HitchtoDrag { get; set; }
        public double LROffset { get; set; }
        public double LRDraft { get; set; }
        public BaseObjectCollection<ImplementProfile> Profiles { get; } = new BaseObjectCollection<ImplementProfile>();
    }
}
