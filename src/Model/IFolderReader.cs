/*
 * A card folder that has been checked, listing its files and reading them into a Summary.
 */
using System.Collections.Generic;

namespace Brimeto.Ag.FarmModel
{
    public interface IFolderReader
    {
        string Folder { get; }
        IReadOnlyList<IFile> Files { get; }
        bool ReadFiles(Summary summary);
    }
}
