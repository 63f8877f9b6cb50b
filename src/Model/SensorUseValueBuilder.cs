/*
 * A numeric reading paired with the SensorUse it belongs to.
 */
namespace Brimeto.Ag.FarmModel
{
    public class SensorUseValueBuilder
    {
        public double Value { get; set; }
        public SensorUse SensorUse { get; set; }
    }
}
