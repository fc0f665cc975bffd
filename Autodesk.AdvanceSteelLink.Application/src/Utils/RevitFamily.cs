using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    /// <summary>
    /// Loads family files into the document, and saves family documents made on the fly to the
    /// temporary folder they are loaded from.
    /// </summary>
    public static class RevitFamily
    {
        private const string TemporaryFolder = "AS-Temporary";
        private const string FamilyExtension = ".rfa";

        /// <summary>
        /// Loads the family of the file and gives the ids of all its types; a family already in
        /// the document under that name (or the file's name) is not loaded again. The category,
        /// unless INVALID, is the one that family must have.
        /// </summary>
        public static List<ElementId> LoadEntireFamily(Document doc, string fileName, string familyName, BuiltInCategory category)
        {
            Family family = null;
            if (File.Exists(fileName))
            {
                TransactionManager.StartAndCommit(doc, ResourceManager.GetString("R163"), () => doc.LoadFamily(fileName, out family));
            }

            if (family == null)
                family = FindFamily(doc, familyName, category) ?? FindFamily(doc, Path.GetFileNameWithoutExtension(fileName), category);

            if (family == null)
                return new List<ElementId>();

            return family.GetFamilySymbolIds().ToList();
        }

        /// <summary>
        /// The first type of the family, loaded from the file when the document does not hold it.
        /// </summary>
        public static FamilySymbol LoadFamily(Document doc, string fileName, string familyName)
        {
            return LoadEntireFamily(doc, fileName, familyName, BuiltInCategory.INVALID)
                .Select(x => doc.GetElement(x)).OfType<FamilySymbol>().FirstOrDefault();
        }

        /// <summary>
        /// Saves the family document as name.rfa in the temporary folder, replacing an earlier
        /// file, closes it and gives the file's path.
        /// </summary>
        public static string SaveAsAndCloseFamily(Document familyDoc, string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), TemporaryFolder);
            Directory.CreateDirectory(folder);

            string path = Path.Combine(folder, name + FamilyExtension);
            DeleteFamilyFile(path);

            familyDoc.SaveAs(path);
            familyDoc.Close(false);
            return path;
        }

        public static void DeleteFamilyFile(string path)
        {
            try
            {
                if (File.Exists(path))
                    File.Delete(path);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Lets the instances of the family cut the elements they are placed in (openings).
        /// </summary>
        public static void SetFamilyOptions(Document familyDoc)
        {
            TransactionManager.StartAndCommit(familyDoc, ResourceManager.GetString("R179"), () =>
            {
                Parameter parameter = familyDoc.OwnerFamily.get_Parameter(BuiltInParameter.FAMILY_ALLOW_CUT_WITH_VOIDS);
                ParameterUtils.SetParameterValue(ref parameter, 1);
                return true;
            });
        }

        private static Family FindFamily(Document doc, string familyName, BuiltInCategory category)
        {
            if (string.IsNullOrEmpty(familyName))
                return null;

            return doc.GetElementsFromModel<Family>()
                .FirstOrDefault(x => x.Name == familyName
                    && (category == BuiltInCategory.INVALID || (x.FamilyCategory != null && x.FamilyCategory.Id.Value == (long)category)));
        }
    }
}
