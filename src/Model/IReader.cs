/*
 * A reader's entry point: it checks a folder and returns an IFolderReader for it.
 */
namespace Brimeto.Ag.FarmModel
{
    public interface IReader
    {
        string Context { get; set; }
        Settings UserSettings { get; }
        IFolderReader ValidateFolder(string folder);
    }
}
