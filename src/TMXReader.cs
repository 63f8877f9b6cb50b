/*
 * Finds TMX files under the AgData folder of a card path and reads them into a Summary in two
 * passes. ValidateFolder must run before ReadFiles, since it fills the resource list with field,
 * vehicle, implement, material and user files and the task list with task files. ReadFiles reads
 * every resource file, then the selected task files, and finally finalizes the summary.
 */
namespace Brimeto.Ag.FarmModel.TMX
{
    using System.Collections.Generic;
    using System.IO;
    using FarmModel.Extensions;

    public class TMXReader : IReader, IFolderReader
    {
        public IFolderReader ValidateFolder(string folder)
        {
            this.Folder = ReaderUtilities.BuildCardPath(folder, "AgData");
            // Both lists are cleared so a second ValidateFolder call does not keep files from an
            // earlier folder.
            this._taskFiles.Clear();
            this._resourceFiles.Clear();

            this.ValidateFields();
            this.ValidateVehicles();
            this.ValidateImplements();
            this.ValidateMaterials();
            this.ValidateUsers();
            // Tasks are validated last, and each task file is handed the resource list itself,
            // which is already filled at this point.
            this.ValidateTasks();

            return this;
        }

        /// <summary>
        /// The search includes all subfolders, not just the top folder.
        /// </summary>
        private IEnumerable<string> GetFiles(string searchPattern) => Directory.GetFiles(this.Folder, searchPattern, SearchOption.AllDirectories);

        private void ValidateFields()
        {
            foreach (var filename in this.GetFiles("*.agf"))
            {
                this._resourceFiles.TryAdd(() => new TMXFieldFile(filename));
            }
        }

        private void ValidateVehicles()
        {
            foreach (var filename in this.GetFiles("*.agv"))
            {
                this._resourceFiles.TryAdd(() => new TMXVehicleFile(filename));
            }
        }

        private void ValidateImplements()
        {
            foreach (var filename in this.GetFiles("*.agi"))
            {
                this._resourceFiles.TryAdd(() => new TMXImplementFile(filename));
            }
        }

        private void ValidateMaterials()
        {
            foreach (var filename in this.GetFiles("*.agm"))
            {
                this._resourceFiles.TryAdd(() => new TMXMaterialFile(filename));
            }
        }

        private void ValidateUsers()
        {
            foreach (var filename in this.GetFiles("*.agu"))
            {
                this._resourceFiles.TryAdd(() => new TMXUserFile(filename));
            }
        }

        private void ValidateTasks()
        {
            foreach (var filename in this.GetFiles("*.agt"))
            {
                this._taskFiles.TryAdd(() => new TMXTaskFile(filename, this._resourceFiles));
            }
        }

        public string Context { get; set; }

        public string Folder { get; private set; }

        /// <summary>
        /// Only task files are exposed, so selection applies to tasks alone while resource files
        /// are always read.
        /// </summary>
        public IReadOnlyList<IFile> Files => this._taskFiles;

        public Settings UserSettings { get; }

        public bool ReadFiles(Summary summary)
        {
            // Resource files are read first so the products and crops they add are already in the
            // summary when the task files are read.
            foreach (var file in this._resourceFiles)
            {
                // Process the resource files first.  Process these even if they're not explicitly selected on the import screen.
                file.Read(summary);
            }

            foreach (var file in this._taskFiles)
            {
                if (!file.IsSelected)
                {
                    // Skip unselected task files.
                    continue;
                }

                // Process task files (the ones selected on the import screen).
                file.Read(summary);
            }

            // Finalizing runs once, after both passes; an exception from any file escapes before
            // this point.
            summary.FinalizeSummary();

            // The result is true whenever no file throws.
            return true;
        }

        private readonly List<TMXFile> _taskFiles = new List<TMXFile>();

        private readonly List<TMXFile> _resourceFiles = new List<TMXFile>();
    }
}
