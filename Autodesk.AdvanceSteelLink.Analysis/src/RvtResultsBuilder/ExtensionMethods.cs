using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace RvtResultsBuilder
{
    static partial class ExtensionMethods
    {
        /// <summary>
        /// The physical element of an analytical one, or the analytical element of a physical one;
        /// null when it has none or it is of another type.
        /// </summary>
        public static T GetCounterPart<T>(this Element element, Document doc) where T : Element
        {
            if (element == null || doc == null)
            {
                return null;
            }
            var manager = AnalyticalToPhysicalAssociationManager.GetAnalyticalToPhysicalAssociationManager(doc);
            return manager == null ? null : doc.GetElement(manager.GetAssociatedElementId(element.Id)) as T;
        }
    }
}
