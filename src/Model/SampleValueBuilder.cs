/*
 * One value of a sample, pairing a sensor-use reading with a product.
 */
namespace Brimeto.Ag.FarmModel
{
    public class SampleValueBuilder
    {
        public SensorUseValueBuilder SensorUseValue { get; set; }
        public Product Product { get; set; }
    }
}
