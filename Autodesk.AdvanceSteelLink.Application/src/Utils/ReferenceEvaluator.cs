/*
 * Ranks Revit references by the built-in category of the element they point to, on the same ladder
 * as the exchange-object evaluator: nodes 2, foundations 3, grids 4, anchors and bolts 5, welds 6,
 * connections 7.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public class ReferenceEvaluator : IPriorityEvaluator<double, Reference>
    {
        private readonly Dictionary<BuiltInCategory, double> _map;
        private readonly Document _doc;

        public ReferenceEvaluator(Document doc)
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
        /// Gets the category through GetCateogry with the stored document and casts its id value to
        /// BuiltInCategory. A user-defined category finds no entry and gets 0, as do null
        /// references and references without a category.
        /// </summary>
        public double GetPriority(Reference item)
        {
            double dBestPriority = 0;
            if (item == null)
            {
                return dBestPriority;
            }
            var cat = item.GetCateogry(_doc);
            if (cat != null)
            {
                var builtinCat = (BuiltInCategory)cat.Id.Value;
                if (_map.ContainsKey(builtinCat))
                {
                    return _map[builtinCat];
                }
            }
            return dBestPriority;
        }
    }
}
