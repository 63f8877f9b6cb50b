/*
 * A keyed work order carrying its prescription map of rated zones.
 */
using Brimeto.Ag.FarmModel.Shared.Prescriptions;

namespace Brimeto.Ag.FarmModel
{
    public class WorkOrder : BaseObject
    {
        public WorkOrder(string key) : base(key)
        {
        }

        public RxMap RxMap { get; set; }
    }
}
