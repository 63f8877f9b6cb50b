using System;
using System.IO;

namespace Brimeto.Ag.FarmModel
{
    public static class ReaderUtilities
    {
        /// <summary>
        /// The folder itself when it is already named cardFolder (any case), else its cardFolder
        /// subfolder.
        /// </summary>
        public static string BuildCardPath(string folder, string cardFolder)
        {
            var name = Path.GetFileName(Path.TrimEndingDirectorySeparator(folder));
            return string.Equals(name, cardFolder, StringComparison.OrdinalIgnoreCase) ? folder : Path.Combine(folder, cardFolder);
        }
    }
}
