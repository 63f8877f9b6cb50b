/*
 * A product that is a chemical, holding its type, an EPANumber text, entry-restriction and posting
 * flags, and optional wind-speed and buffer-distance limits.
 */
namespace Brimeto.Ag.FarmModel
{
    public class Chemical : Product
    {
        public Chemical(string key) : base(key)
        {
        }

        public ChemicalType Type { get; set; }
        public string EPANumber { get; set; }
        public bool RestrictedEntry { get; set; }
        public bool PostingRequired { get; set; }
        public double? MaximumWindSpeed { get; set; }
        public double? BufferDistance { get; set; }
    }
}
