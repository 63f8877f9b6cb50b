namespace Brimeto.Ag.FarmModel.Guidance
{
    /// <summary>
    /// Patterns used together, such as a headland and its infill.
    /// </summary>
    public class PatternGroup : BaseObject
    {
        public PatternGroup(string key) : base(key)
        {
        }

        public BaseObjectCollection<Pattern> Patterns { get; } = new BaseObjectCollection<Pattern>();
    }
}
