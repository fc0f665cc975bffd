using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.IndexingService
{
    /// <summary>
    /// One indexed family file: its path, its family name (the file name) and the type names it
    /// offers.
    /// </summary>
    public class FamilyFile
    {
        public string Path { get; set; }
        public string FamilyName { get; set; }
        public DateTime LastWriteTime { get; set; }
        public List<string> Symbols { get; set; }

        public FamilyFile()
        {
            Path = string.Empty;
            FamilyName = string.Empty;
            Symbols = new List<string>();
        }
    }

    public class FamilyIndex
    {
        public List<FamilyFile> Files { get; set; }

        public FamilyIndex()
        {
            Files = new List<FamilyFile>();
        }
    }

    /// <summary>
    /// The index file kept in the given folder; it is read on creation and written by Save.
    /// </summary>
    public class Repository
    {
        private const string IndexFileName = "FamilyIndex.xml";

        private readonly string _folder;

        public Repository(string folder)
        {
            _folder = folder;
            Index = Utils.Deserialize<FamilyIndex>(GetIndexFileName()) ?? new FamilyIndex();
        }

        public FamilyIndex Index { get; private set; }

        public string GetIndexFileName()
        {
            return System.IO.Path.Combine(_folder, IndexFileName);
        }

        public void Save()
        {
            Utils.Serialize(Index, GetIndexFileName());
        }

        public FamilyFile Find(string path)
        {
            return Index.Files.FirstOrDefault(x => string.Equals(x.Path, path, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Family files of that family name that offer the type, or whose types are not known.
        /// </summary>
        public IEnumerable<FamilyFile> Find(string familyName, string symbolName)
        {
            return Index.Files.Where(x => string.Equals(x.FamilyName, familyName, StringComparison.OrdinalIgnoreCase)
                && (x.Symbols.Count == 0 || x.Symbols.Contains(symbolName)));
        }
    }
}
