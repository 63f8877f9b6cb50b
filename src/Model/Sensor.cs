namespace Brimeto.Ag.FarmModel
{
    public class Sensor : BaseObject
    {
        public Sensor(string key) : base(key)
        {
        }

        public SensorType Type { get; set; }
        public Units? Units { get; set; }

        /// <summary>
        /// A sensor named after its type when no name is given.
        /// </summary>
        public static Sensor CreateSensor(string key, SensorType type, Units? units, string name) => new Sensor(key)
        {
            Type = type,
            Units = units,
            Name = name ?? type.ToString()
        };
    }
}
