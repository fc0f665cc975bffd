/*
 * Applies the same category priority table as ReferenceEvaluator to elements already in hand,
 * reading the category straight from the element.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class RevitElementEvaluator : IPriorityEvaluator<double, Element>
    {
        private readonly Dictionary<BuiltInCategory, double> _map;
        private readonly Document _doc;

        public RevitElementEvaluator(Document doc)
        {
            _doc = doc;
            _map = new Dictionary<BuiltInCategory, double>();
            _map.Add(BuiltInCategory.OST_AnalyticalNodes, 2);
            _map.Add(BuiltInCategory.OST_StructuralFoundation, 3);
            _map.Add(BuiltInCategory.OST_Grids, 4);
            _map.Add(BuiltInCategory.OST_StructConnectionAnchors, 5);
            _map.Add(BuiltInCategory.OST_StructConnectionBolts, 5);
            _map.Add(BuiltInCategory.OST_StructConnectionWelds, 6);
            _map.Add(BuiltInCategory.OST_StructConnections, 7);
        }

        /// <summary>
        /// Null elements and elements with no category get 0. Otherwise the category id is cast to
        /// BuiltInCategory, so a weld element gets 6, while a wall, which is absent from the table,
        /// gets 0.
        /// </summary>
        public double GetPriority(Element item)
        {
            double dBestPriority = 0;
            if (item == null)
                return dBestPriority;

            var cat = item.Category;
            if (cat != null)
            {
                var builtinCat = (BuiltInCategory)cat.Id.Value;
                if (_map.ContainsKey(builtinCat))
                    return _map[builtinCat];
            }

            return dBestPriority;
        }
    }
}
