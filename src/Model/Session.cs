/*
 * A keyed stretch of work with UTC start and end times. Through small wrapper objects, it lists
 * the operators, vehicles, implements and products used, and the data sets it recorded;
 * Task.Sessions groups sessions under a task.
 */
using System;
using System.Collections.Generic;

namespace Brimeto.Ag.FarmModel
{
    public class Session : BaseObject
    {
        public Session(string key) : base(key)
        {
        }

        public DateTime StartUTC { get; set; }
        public DateTime EndUTC { get; set; }
        public List<OperatorUse> Operators { get; } = new List<OperatorUse>();
        public List<VehicleUse> Vehicles { get; } = new List<VehicleUse>();
        public List<ImplementUse> Implements { get; } = new List<ImplementUse>();
        public List<ProductUse> Products { get; } = new List<ProductUse>();
        public List<DataSet> DataSets { get; } = new List<DataSet>();
    }
}
