/*
 * Ties one Vehicle to a Session through Session.Vehicles.
 */
namespace Brimeto.Ag.FarmModel
{
    public class VehicleUse
    {
        public Vehicle Vehicle { get; set; }
    }
}
