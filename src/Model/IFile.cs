using System.Collections.Generic;

namespace Brimeto.Ag.FarmModel
{
    /// <summary>
    /// One file of a card, as listed for selection.
    /// </summary>
    public interface IFile
    {
        string Name { get; }
        bool IsSelected { get; set; }
        IDictionary<string, object> Properties { get; }
        void Read(Summary summary);
    }
}
