namespace Brimeto.Ag.FarmModel
{
    public class ImplementProfile : BaseObject
    {
        public ImplementProfile(string key) : base(key)
        {
        }

        public double ApplicationWidth { get; set; }
        public double SwathWidth { get; set; }
        public OperationType OperationType { get; set; }
        public string LayoutType { get; set; }

        /// <summary>
        /// The profile's document as read, gzip-compressed; the writer starts from it.
        /// </summary>
        public byte[] Data { get; set; }
    }
}
