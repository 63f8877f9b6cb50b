/*
 * Ties a Sensor to a data set through DataSet.SensorUses.
 */
namespace Brimeto.Ag.FarmModel
{
    public class SensorUse
    {
        public Sensor Sensor { get; set; }
    }
}
