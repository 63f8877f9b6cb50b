namespace Brimeto.Ag.FarmModel.Spatial
{
    /// <summary>
    /// Any shape the model holds: Point, Line, Polygon or MultiPolygon.
    /// </summary>
    public interface IGeometry
    {
    }
}
