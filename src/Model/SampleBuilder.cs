/*
 * One sample: its creation time in UTC, an optional Guid, its geometry and its list of values.
 */
using System;
using System.Collections.Generic;
using Brimeto.Ag.FarmModel.Spatial;

namespace Brimeto.Ag.FarmModel
{
    public class SampleBuilder
    {
        public DateTime CreatedUTC { get; set; }
        public Guid? Guid { get; set; }
        public IGeometry Geometry { get; set; }
        public List<SampleValueBuilder> SampleValues { get; set; }
    }
}
