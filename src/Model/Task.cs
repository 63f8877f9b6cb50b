/*
 * A keyed task on a field, typed by TaskType, that groups its sessions and can point to a work
 * order by Guid.
 */
using System.Collections.Generic;

namespace Brimeto.Ag.FarmModel
{
    public class Task : BaseObject
    {
        public Task(string key) : base(key)
        {
        }

        public Field Field { get; set; }
        public TaskType Type { get; set; }
        public System.Guid? WorkOrderGuid { get; set; }
        public List<Session> Sessions { get; } = new List<Session>();
    }
}
