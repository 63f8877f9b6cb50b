namespace Brimeto.Ag.FarmModel
{
    public class VehicleProfile : BaseObject
    {
        public VehicleProfile(string key) : base(key)
        {
        }

        public string VehicleType { get; set; }
        public string Manufacturer { get; set; }

        /// <summary>
        /// The profile's document as read, gzip-compressed; the writer starts from it.
        /// </summary>
        public byte[] Data { get; set; }
    }
}
