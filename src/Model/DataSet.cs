/*
 * A keyed data set holding the sensor uses it records and a SampleCollection of its samples.
 */
using System.Collections.Generic;

namespace Brimeto.Ag.FarmModel
{
    public class DataSet : BaseObject
    {
        public DataSet(string key) : base(key)
        {
        }

        public List<SensorUse> SensorUses { get; } = new List<SensorUse>();
        public SampleCollection Samples { get; } = new SampleCollection();
    }
}
