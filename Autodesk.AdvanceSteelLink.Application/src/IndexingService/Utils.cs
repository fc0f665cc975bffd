using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Autodesk.AdvanceSteelLink.IndexingService
{
    public static class Utils
    {
        /// <summary>
        /// Reads an object written as XML; a missing or unreadable file gives null.
        /// </summary>
        public static T Deserialize<T>(string fileName) where T : class
        {
            try
            {
                using (var stream = File.OpenRead(fileName))
                {
                    return new XmlSerializer(typeof(T)).Deserialize(stream) as T;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static void Serialize<T>(T value, string fileName)
        {
            using (var stream = File.Create(fileName))
            {
                new XmlSerializer(typeof(T)).Serialize(stream, value);
            }
        }

        /// <summary>
        /// Type names of a family file, read from the type catalog beside it (same name, .txt):
        /// the first line is the header, every other line starts with a type name. A family
        /// without a catalog gives no names.
        /// </summary>
        public static List<string> GetTypeNames(string familyFile)
        {
            var names = new List<string>();
            var catalog = Path.ChangeExtension(familyFile, ".txt");
            if (!File.Exists(catalog))
                return names;

            string[] lines = File.ReadAllLines(catalog);
            for (int i = 1; i < lines.Length; i++)
            {
                var name = lines[i].Split(',')[0].Trim().Trim('"');
                if (!string.IsNullOrEmpty(name) && !names.Contains(name))
                    names.Add(name);
            }
            return names;
        }
    }
}
