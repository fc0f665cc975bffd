/*
 * Maps Revit structural connection handlers to palette items loaded from SteelConnectionsData.xml,
 * in the folder given by the SteelConnectionsDataPath setting. GetItems reads the file once and
 * caches the items keyed by lowercased command. A handler lookup goes from the handler to its type
 * element's connection Guid, then scans the cached items for that TypeId.
 */
using Autodesk.AdvanceSteelLink.IndexingService;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
  public static class StructuralConnectionTypesData
  {
    private static Dictionary<string, PaletteItem> _items;

    public static Dictionary<string, PaletteItem> GetItems()
    {
      // The cache is built once, so a missing file leaves an empty dictionary that is never
      // reloaded.
      if(_items == null)
      {
        _items = new Dictionary<string, PaletteItem>();

        PaletteData data = null;

        var file = Path.Combine(RevitLinkUtils.GetASSettingsValue("SteelConnectionsDataPath"), "SteelConnectionsData.xml");
        if (File.Exists(file))
          data = Autodesk.AdvanceSteelLink.IndexingService.Utils.Deserialize<PaletteData>(file);

        if (data != null)
        {
          foreach (var category in data.Categories)
          {
            foreach (var item in category.Items)
            {
              // Add throws on a repeated key, so two commands that differ only in case raise an
              // exception here.
              _items.Add(item.Command.ToLower(), item);
            }
          }
        }
      }

      return _items;
    }

    public static string GetConnectionRule(this StructuralConnectionHandler conn, Document doc)
    {
      var item = GetConnectionHandlerTypeData(conn, doc);
      if(item != null) return item.Command;
      // A handler with no matching item gives an empty string.
      return "";
    }


    public static PaletteItem GetConnectionHandlerTypeData(this StructuralConnectionHandler conn, Document doc)
    {
      var typeGuid = GetConnectionHandlerTypeGuid(conn, doc);
      if (typeGuid == Guid.Empty)
        return null;

      // This is a linear scan. A default KeyValuePair has a null Value, so no match returns null,
      // and several items sharing a Guid return the first in enumeration order.
      return GetItems().Where(x => x.Value.TypeId.Equals(typeGuid)).FirstOrDefault().Value;
    }

    public static Guid GetConnectionHandlerTypeGuid(this StructuralConnectionHandler conn, Document doc)
    {
      if (conn == null || doc == null)
        return Guid.Empty;

      var typeId = conn.GetTypeId();
      if (typeId == ElementId.InvalidElementId)
        return Guid.Empty;
      
      // A direct cast, so an element of another type throws instead of giving null.
      StructuralConnectionHandlerType scht = (StructuralConnectionHandlerType)doc.GetElement(typeId);
      if(scht == null)
        return Guid.Empty;
      
      return scht.ConnectionGuid;
    }

    public static BuiltInCategory GetConnectionCategory(string rvtObjectStyle)
    {
      // The fallback category is kept for an empty style and when Enum.Parse fails on a string
      // that is not a case-matching name or a number.
      BuiltInCategory bic = (BuiltInCategory)(-2009030);

      if (string.IsNullOrEmpty(rvtObjectStyle))
        bic = (BuiltInCategory)(-2009030);
      else
      {
        try
        {
          bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), rvtObjectStyle);
        }
        catch (Exception)
        {
        }
      }

      return bic;
    }
  }
}
