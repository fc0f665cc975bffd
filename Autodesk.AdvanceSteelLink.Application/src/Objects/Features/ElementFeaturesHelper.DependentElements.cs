namespace Autodesk.AdvanceSteelLink.Application.Objects.Features
{
    using Autodesk.Revit.DB;
    using System.Collections.Generic;
    using System.Linq;

    public static partial class ElementFeaturesHelper
    {
        /// <summary>
        /// The elements of type T that depend on the element (its sketches, the doors and windows
        /// it hosts), restricted to the given categories when there are any.
        /// </summary>
        private static List<T> GetDependentElements<T>(Element element, Document doc, params BuiltInCategory[] categories) where T : Element
        {
            ElementFilter filter = new ElementClassFilter(typeof(T));
            if (categories.Length > 0)
                filter = new LogicalAndFilter(filter, new ElementMulticategoryFilter(categories));

            return element.GetDependentElements(filter).Select(x => doc.GetElement(x)).OfType<T>().ToList();
        }
    }
}
