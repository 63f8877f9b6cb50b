/*
 * Writes a Summary as card files under a folder; Context and UserSettings shape the output.
 */
namespace Brimeto.Ag.FarmModel
{
    public interface IWriter
    {
        string Application { get; set; }
        string ApplicationVersion { get; set; }
        string Context { get; set; }
        Settings UserSettings { get; }
        void WriteFiles(Summary summary, string folder);
    }
}
