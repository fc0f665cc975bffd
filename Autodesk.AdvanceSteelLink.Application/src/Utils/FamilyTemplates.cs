/*
 * Gives the family templates folder, which is found next to the loaded add-in assembly.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.IO;
using System.Reflection;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.DB.ExtensibleStorage;



namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    static class FamilyTemplates
    {
        public static string GetDirectory(UIApplication app)
        {
            string strRet = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The trailing separator lets callers add a file name by plain concatenation.
            strRet = Path.Combine(strRet, HardcodedValues.FamilyTemplatesDir) + Path.DirectorySeparatorChar;
            return strRet;
        }
    }
}
