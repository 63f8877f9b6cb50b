/*
 * Reader and writer user settings, holding a unit system that is Metric by default.
 */
namespace Brimeto.Ag.FarmModel
{
    public class Settings
    {
        public UnitSystem UnitSystem { get; set; }
    }

    public enum UnitSystem
    {
        Metric,
        Imperial
    }
}
