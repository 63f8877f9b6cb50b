namespace Brimeto.Ag.FarmModel
{
    /// <summary>
    /// A material applied in the field. Rates are per square metre, in Units.
    /// </summary>
    public abstract class Product : BaseObject
    {
        protected Product(string key) : base(key)
        {
        }

        public Units Units { get; set; }
        public ProductForm Form { get; set; }
        public string Notes { get; set; }
        public string Manufacturer { get; set; }
        public bool IsTrusted { get; set; }
        public double DefaultRate { get; set; }
        public double? AlternateTargetRate { get; set; }
        public double? MinRate { get; set; }
        public double? MaxRate { get; set; }
        public double? RateIncrement { get; set; }
        public double? Density { get; set; }
    }
}
