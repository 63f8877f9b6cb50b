using System.ComponentModel;
using Brimeto.Ag.FarmModel.Shared;

namespace Brimeto.Ag.FarmModel.TMX
{
    public class TMXWriterSettings : Settings
    {
        /// <summary>
        /// Gets/sets whether boundaries should all be exported as FieldBoundary type 
        /// or by their appropriate legacy type (e.g. PivotBoundary, OutboundaryBoundary...). 
        /// </summary>
        [DefaultValue(false)]
        [Description("Export legacy boundaries")]
        public bool ExportLegacyBoundaries { get; set; }
    }
}
