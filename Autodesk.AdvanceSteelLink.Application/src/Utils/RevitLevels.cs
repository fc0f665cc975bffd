/*
 * Keeps a static, name-keyed table that pairs ALDENOR levels with Revit levels and writes that
 * table in either direction. Entries come from imported ALDENOR objects through SetFromALDENOR, or
 * from Revit levels through ExportLevel. SaveToALDENOR chains the lower altitudes and adds the
 * levels to the model. SaveToRevit matches or creates a Revit level for each entry inside one
 * transaction. Lists of the document's levels and plan views are loaded only when empty and then
 * kept until Clear, so Clear has to run before working on another document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ADVANCEEXCHANGEMODELLib21;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    /// <summary>
    /// Defines a list of unique <see cref="Autodesk.Revit.DB.Level"/> 
    /// </summary>
    public static class RevitLevels
    {
        /// <summary>
        /// Returns the same dictionary instance as LevelsMap, so callers that add through it change
        /// the shared table.
        /// </summary>
        public static Dictionary<string, LevelStructure> LevelsTable => LevelsMap;

        /// <summary>
        /// Empties the table and both caches; the caches are only reloaded when empty, so skipping
        /// this would reuse elements from a previous document.
        /// </summary>
        public static void Clear()
        {
            LevelsMap.Clear();
            DocumentLevels.Clear();
            DocumenteViewPlanes.Clear();
        }

        /// <summary>
        /// Only GARRONOLevel objects are taken, and the first one with a given name wins.
        /// RevitLevel stays null until SaveToRevit links it.
        /// </summary>
        public static void SetFromALDENOR(IEnumerable<IGREXObject> values)
        {
            foreach (var level in values.OfType<GARRONOLevel>())
            {
                if (!LevelsTable.ContainsKey(level.Name))
                {
                    LevelsTable.Add(level.Name, new LevelStructure { ALDENORLevel = level, RevitLevel = null });
                }
            }
        }

        public static void SaveToALDENOR(IGREXModel model)
        {
            if (model == null) return;

            // Copies the table ordered by upper altitude; the loop below reads it by position with
            // ElementAt.
            var refList = LevelsTable.OrderBy(x => x.Value.ALDENORLevel.AltSup).ToDictionary(pair => pair.Key, pair => pair.Value);
            for (var i = 0; i < refList.Count; i++)
            {
                var value = refList.ElementAt(i).Value;
                // With AltSup values 0, 3 and 6.5, the lowest level gets AltInf -3 and the others
                // get 0 and 3, each taking the AltSup of the level below.
                if (i == 0)
                {
                    value.ALDENORLevel.AltInf = value.ALDENORLevel.AltSup - 3;
                }
                else
                {
                    var previousValue = refList.ElementAt(i - 1).Value;
                    value.ALDENORLevel.AltInf = previousValue.ALDENORLevel.AltSup;
                }
            }

            // Every level is added to the model, but only levels already linked to a Revit element
            // have their id stored against that element's UniqueId.
            foreach (var refItem in refList)
            {
                model.AddObject(refItem.Value.ALDENORLevel);
                if (refItem.Value.RevitLevel != null)
                    StorageTableUtils.SetALDENORId(refItem.Value.RevitLevel.UniqueId, refItem.Value.ALDENORLevel, model);
            }
        }

        /// <summary>
        /// Imports each table entry in one committed transaction, then stores the link even when no
        /// Revit level could be made and RevitLevel is null.
        /// </summary>
        public static void SaveToRevit(UIApplication app)
        {
            if (app == null)
                return;
            TransactionManager.StartAndCommit(RevitLinkUtils.getActiveDocument(app), ResourceManager.GetString("R112"), () =>
            {
                foreach (var item in LevelsTable)
                {
                    ImportLevel(item.Value.ALDENORLevel, app);
                    StorageTableUtils.Insert(item.Value.RevitLevel, item.Value.ALDENORLevel);
                }
                return true;
            });
        }

        private static Element ImportLevel(IGREXLevel level, UIApplication app)
        {
            if (level == null || app == null)
                return null;

            Level revitLevel = null;
            var altitudeObject = level.AltSup; // Dimensions in meters
            var doc = RevitLinkUtils.getActiveDocument(app);

            // The caches are filled from the document only on first use.
            if (!DocumenteViewPlanes.Any())
            {
                DocumenteViewPlanes.AddRange(Utilities.GetElementsFromModel<Autodesk.Revit.DB.ViewPlan>(doc));
            }
            if (!DocumentLevels.Any())
            {
                DocumentLevels.AddRange(Utilities.GetElementsFromModel<Level>(doc));
            }

            for (var i = 0; i < DocumentLevels.Count; i++)
            {
                // ProjectElevation is in feet and is converted to meters to compare with AltSup.
                // On a match, the existing level is renamed and reused instead of creating a new
                // one.
                if (RevitLinkUtils.ISEQUAL((DocumentLevels[i] as Level).ProjectElevation.FeetToMeter(), altitudeObject))
                {
                    //If level with same altitude already exist return it
                    RenameRevitLevel((Level)DocumentLevels[i], level.Name);
                    revitLevel = DocumentLevels[i] as Level;
                    break;
                }
            }

            if (revitLevel == null)
            {
                try
                {
                    // Any exception during creation is swallowed. If Level.Create succeeded before
                    // the failure, the level is still kept.
                    var revitAltitudeObject = altitudeObject.MeterToFeet(); //  Dimensions in feet
                    revitLevel = Level.Create(doc, revitAltitudeObject);

                    revitLevel.Name = level.Name;

                    // Uses the first floor-plan view family type; if there is none, the level gets
                    // no plan view.
                    var vft = Utilities.GetElementsFromModel<ViewFamilyType>(app)
                        .Where(param => param.ViewFamily == ViewFamily.FloorPlan).FirstOrDefault();            

                    if (vft != null)
                    {
                        ViewPlan.Create(doc, vft.Id, revitLevel.Id);
                    }
                }
                catch (Exception) { }
                // Adding the new level to the cache lets a later entry at the same altitude reuse
                // it.
                if (revitLevel != null)
                    DocumentLevels.Add(revitLevel);
            }
            // Links the table entry with this name to the result, which may be null.
            var levelStructure = GetLevelByName(level.Name);
            if (levelStructure != null)
            {
                levelStructure.RevitLevel = revitLevel;
            }
            return revitLevel;
        }

        /// <summary>
        /// Registers a Revit level under its name, with AltSup taken from its elevation in meters.
        /// AltInf stays 0 until SaveToALDENOR recomputes it. An existing entry with that name is
        /// left unchanged. Returns the name, or an empty string for null.
        /// </summary>
        public static string ExportLevel(Element revitLevel)
        {
            if (revitLevel == null)
                return string.Empty;
            var val = GetLevelByName(revitLevel.Name);
            if (val == null)
            {
                var garronoLevel = CreateGARRONOLevel(revitLevel.Name);
                garronoLevel.AltSup = (revitLevel as Autodesk.Revit.DB.Level).ProjectElevation.FeetToMeter();
                val = new LevelStructure { ALDENORLevel = garronoLevel, RevitLevel = revitLevel };
                LevelsMap.Add(garronoLevel.Name, val);
            }
            return revitLevel.Name;
        }

        public static IReadOnlyList<Level> GetLevels(Element element)
        {
            if (element == null)
            {
                return new List<Level>();
            }
            // Collects each Level referenced by any ElementId parameter. A level referenced by two
            // parameters appears twice.
            IEnumerable<Level> levelParams = element.Parameters.OfType<Parameter>()
                .Where(p => StorageType.ElementId == p.StorageType)
                .Select(param => RevitLinkUtils.GetElement(param.AsElementId(), element.Document))
                .Where(param => param != null).OfType<Level>();
            return (levelParams != null) ? levelParams.ToList() : new List<Level>();
        }

        /// <summary>
        /// All values are in feet. Returns the first level whose elevation equals altitudeLevel,
        /// otherwise the level nearest altitudeObject. Example: with levels at 0, 10 and 20 and
        /// inputs 15 and 12, the distances are 12, 2 and 8, so the level at 10 is returned. Returns
        /// null if there are no levels.
        /// </summary>
        public static Level GetRevitLevel(UIApplication app, double altitudeLevel, double altitudeObject = 0)
        {
            double min = 0;
            // min distance
            bool bFound = false;
            Level nearestLevel = null;


            if (!DocumentLevels.Any())
            {
                DocumentLevels.AddRange(Utilities.GetElementsFromModel<Level>(app));
            }
            for (var i = 0; i < DocumentLevels.Count; ++i)
            {
                double querySpotAltitude = (DocumentLevels[i] as Level).ProjectElevation; // Dimensions in feet
                if (RevitLinkUtils.ISEQUAL(querySpotAltitude, altitudeLevel)) // All inputs expected to be in feet
                    return DocumentLevels[i] as Level;
                double distAbsolute = Math.Abs(querySpotAltitude - altitudeObject); // Dimensions in feet

                // The first level sets the starting minimum, so some level is always picked when
                // the list is not empty.
                if (!bFound)
                {
                    nearestLevel = DocumentLevels[i] as Level;
                    bFound = true;
                    min = distAbsolute;
                }
                if (RevitLinkUtils.ISSMALLER(distAbsolute, min))
                {
                    min = distAbsolute;
                    nearestLevel = DocumentLevels[i] as Level;
                }
            }
            return nearestLevel;
        }

        public static LevelStructure GetLevelByName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            LevelStructure val = null;
            // On a miss, TryGetValue leaves val null.
            LevelsMap.TryGetValue(name, out val);
            return val;
        }

        /// <summary>
        /// Default level: upper altitude 3, lower altitude 0, index 0.
        /// </summary>
        public static GARRONOLevel CreateGARRONOLevel(string name = "Level Extra")
        {
            var garronoLevel = new GARRONOLevelClass();
            garronoLevel.Name = name;
            garronoLevel.AltSup = 3.0d;
            garronoLevel.AltInf = 0.0d;
            garronoLevel.Index = 0;

            return garronoLevel;
        }

        /// <summary>
        /// Renames the level and then renames its cached plan views whose names contain the old
        /// name. For example, renaming "Level 1" to "L1" turns "Level 1 - Plan" into "L1 - Plan".
        /// If the level rename throws, the views are left alone. Failures on individual views are
        /// ignored.
        /// </summary>
        private static void RenameRevitLevel(Level level, string newName)
        {
            if (level == null || string.IsNullOrEmpty(newName))
                return;

            var oldName = level.Name;
            if (oldName == newName)
                return;
            try
            {
                level.Name = newName;
            }
            catch (Exception) { return; }
            foreach (var item in DocumenteViewPlanes.Cast<ViewPlan>().Where(param => param.GenLevel != null && param.GenLevel.Id.Value == level.Id.Value && param.Name.Contains(oldName)))
            {
                try
                {
                    var newViewName = item.Name.Replace(oldName, newName);
                    item.Name = newViewName;
                }
                catch (Exception) { }

            }
        }

        #region Members
        /// <summary>
        /// Table keyed by level name.
        /// </summary>
        private static Dictionary<string, LevelStructure> LevelsMap = new Dictionary<string, LevelStructure>();

        /// <summary>
        /// Cache of the document's levels, including levels created during import.
        /// </summary>
        private static List<Element> DocumentLevels = new List<Element>();
        /// <summary>
        /// Cache of the document's plan views, used only when renaming.
        /// </summary>
        private static List<Element> DocumenteViewPlanes = new List<Element>();
        #endregion
    }
}
