using System;

namespace Brimeto.Ag.FarmModel
{
    /// <summary>
    /// Where a card comes from; the writer puts it in the manifests.
    /// </summary>
    public class Source
    {
        public Guid Guid { get; set; }
        public string FileName { get; set; }
        public string DisplayType { get; set; }
        public string SerialNumber { get; set; }
    }
}
