/*
 * A Product for seed, linked to its Crop, with optional seed and bushel weights.
 */
namespace Brimeto.Ag.FarmModel
{
    public class Seed : Product
    {
        public Seed(string key) : base(key)
        {
        }

        public Crop Crop { get; set; }
        public double? SeedWeight { get; set; }
        public double? BushelWeight { get; set; }
    }
}
