/*
 * Maps integer handles read from extensible storage to Revit walls in a static cache. AddLink
 * registers a wall under the handle stored for its UniqueId. GetLink answers from the cache or, on
 * a miss, resolves the handle's stored reference in the active document and caches the result.
 * Clear empties the cache.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class RevitWallFoundationLink
    {
        private static Dictionary<int, Wall> Relations = new Dictionary<int, Wall>();

        public static void AddLink(Wall wall)
        {
            if (wall != null)
            {
                int handle = ExtensibleStorage.StorageTableUtils.GetValue(wall.UniqueId);
                // The first wall registered under a handle is kept, and later walls with the same
                // handle are ignored.
                if (!Relations.ContainsKey(handle))
                {
                    Relations.Add(handle, wall);
                }
            }
        }
        // returns the wall if found
        public static Wall GetLink(int wallId)
        {
            Wall wall = null;
            Relations.TryGetValue(wallId, out wall);

            Document doc = RevitLinkUtils.getActiveDocument(RevitLinkUtils.App);
            // Without an active document this returns null, even when the wall was already cached.
            if (doc == null)
            {
                return null;
            }
            if (wall == null)
            {
                // Only the first stored reference is tried. Subelement references are rejected, so
                // only whole wall elements resolve, and a resolved wall is cached for later calls.
                Reference wallRef = ExtensibleStorage.StorageTableUtils.GetReferences(wallId).FirstOrDefault();
                if (wallRef != null && !wallRef.IsSubelement())
                {
                    Element revitWallElement = doc.GetElement(wallRef);
                    if (revitWallElement != null && revitWallElement is Wall)
                    {
                        wall = revitWallElement as Wall;
                        Relations.Add(wallId, wall);
                    }
                }
            }
            return wall;
        }

        public static void Clear()
        {
            Relations.Clear();
        }
    }
}
