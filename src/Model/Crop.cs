/*
 * A keyed crop that can name a MasterCrop, or leave it null.
 */
namespace Brimeto.Ag.FarmModel
{
    public class Crop : BaseObject
    {
        public Crop(string key) : base(key)
        {
        }

        public MasterCrop? MasterCrop { get; set; }
    }
}
