using System.Collections.Generic;

namespace Brimeto.Ag.FarmModel.Shared.Prescriptions
{
    /// <summary>
    /// A work order's prescription: zones, each with its rate.
    /// </summary>
    public class RxMap
    {
        public List<RxZone> Zones { get; } = new List<RxZone>();
    }
}
