/*
 * Picks one structural engineering plan view per level and returns the views sorted by level
 * elevation, lowest first. Templates and views that have no generating level are skipped.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class RevitStructureLevelViews
    {
        public static List<ViewPlan> GetStructureViewsForLevels(Document revitDoc)
        {
            var plans = new List<ViewPlan>();
            var plansCollector = new FilteredElementCollector(revitDoc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>();
            foreach (ViewPlan view in plansCollector)
            {
                if (view.ViewType == ViewType.EngineeringPlan && view.Discipline == ViewDiscipline.Structural && !view.IsTemplate && view.GenLevel != null)
                {
                    // When a level already has a view, the new view replaces it only if the kept
                    // view's name contains the new view's name. For example, a kept "Level 1 Copy"
                    // is replaced by "Level 1"; otherwise the view seen first stays.
                    var found = plans.FirstOrDefault(vp => vp.GenLevel.Id == view.GenLevel.Id);
                    if (found != null)
                    {
                        if (found.Name.Contains(view.Name))
                        {
                            plans.Remove(found);
                            plans.Add(view);
                        }
                    }
                    else
                    {
                        plans.Add(view);
                    }
                }
            }
            return plans.OrderBy(vp => vp.GenLevel.Elevation).ToList();
        }
    }
}
