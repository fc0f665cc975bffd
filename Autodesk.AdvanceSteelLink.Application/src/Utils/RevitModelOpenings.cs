/*
 * Caches the Revit openings of a document grouped by the id of their host element. The map is
 * built in a single pass the first time GetOpenings runs, and later calls reuse it. Later calls
 * ignore their document argument until Clear empties the map and resets the flag, so Clear is
 * needed before querying another document or after openings change.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using Autodesk.AdvanceSteelLink.Mapping.Utils;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class RevitModelOpenings
    {
        private static bool _initialized = false;
        private static Dictionary<ElementId, List<Opening>> _openingsMap = new Dictionary<ElementId, List<Opening>>();

        public static void Clear()
        {
            _openingsMap.Clear();
            _initialized = false;
        }

        private static void InitializeMap(Document doc)
        {
            if (!_initialized)
            {
                var openings = doc.GetElementsFromModel<Opening>();

                foreach (var opening in openings)
                {
                    // Openings without a host are skipped, so no lookup ever returns them.
                    if (opening.Host != null)
                    {
                        if (_openingsMap.ContainsKey(opening.Host.Id))
                        {
                            _openingsMap[opening.Host.Id].Add(opening);
                        }
                        else
                        {
                            _openingsMap.Add(opening.Host.Id, (new List<Opening>() { opening }));
                        }
                    }
                }
                _initialized = true;
            }
        }

        public static List<Opening> GetOpenings(Document doc, ElementId id)
        {
            if (!_initialized)
            {
                InitializeMap(doc);
            }
            if (_openingsMap.ContainsKey(id))
            {
                // The cached list itself is returned, so anything a caller adds to it changes the
                // cache for later lookups.
                return _openingsMap[id];
            }

            // Hosts with no openings get a new empty list, so callers can iterate without a null
            // check.
            return new List<Opening>();
        }
    }
}
