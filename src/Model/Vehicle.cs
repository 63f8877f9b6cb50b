/*
 * A keyed vehicle with its VehicleType and a keyed collection of its profiles.
 */
namespace Brimeto.Ag.FarmModel
{
    public class Vehicle : BaseObject
    {
        public Vehicle(string key) : base(key)
        {
        }

        public VehicleType Type { get; set; }
        public BaseObjectCollection<VehicleProfile> Profiles { get; } = new BaseObjectCollection<VehicleProfile>();
    }
}
