using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.IndexingService
{
    /// <summary>
    /// Indexes family files (*.rfa) by family and type name into the index file of the given
    /// folder, so that a family offering a section can be found without loading it.
    /// </summary>
    public class Service
    {
        private const string FamilyFilePattern = "*.rfa";

        public Service(string folder)
        {
            Repository = new Repository(folder);
        }

        public Repository Repository { get; private set; }

        public event EventHandler ProgressStarted;
        public event EventHandler ProgressEnded;

        public void IndexDirectory(string path, SearchOption searchOption)
        {
            ProgressStarted?.Invoke(this, EventArgs.Empty);
            try
            {
                if (Directory.Exists(path))
                {
                    foreach (var file in Directory.GetFiles(path, FamilyFilePattern, searchOption))
                        Add(file);
                }
                Repository.Save();
            }
            finally
            {
                ProgressEnded?.Invoke(this, EventArgs.Empty);
            }
        }

        public void IndexFile(string fileName)
        {
            if (!File.Exists(fileName))
                return;

            Add(fileName);
            Repository.Save();
        }

        /// <summary>
        /// Keeps only the files that still exist in one of the given folders.
        /// </summary>
        public void Update(List<string> directories)
        {
            var folders = directories.Where(x => !string.IsNullOrEmpty(x))
                .Select(x => Path.GetFullPath(x).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar).ToList();

            Repository.Index.Files.RemoveAll(x => !File.Exists(x.Path)
                || !folders.Any(f => x.Path.StartsWith(f, StringComparison.OrdinalIgnoreCase)));
            Repository.Save();
        }

        /// <summary>
        /// A file already indexed is read again only when it changed since.
        /// </summary>
        private void Add(string fileName)
        {
            var path = Path.GetFullPath(fileName);
            var lastWrite = File.GetLastWriteTimeUtc(path);
            var entry = Repository.Find(path);
            if (entry != null && entry.LastWriteTime == lastWrite)
                return;

            if (entry == null)
            {
                entry = new FamilyFile { Path = path };
                Repository.Index.Files.Add(entry);
            }
            entry.FamilyName = Path.GetFileNameWithoutExtension(path);
            entry.LastWriteTime = lastWrite;
            entry.Symbols = Utils.GetTypeNames(path);
        }
    }
}
