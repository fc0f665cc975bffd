// Stand-in for the host CAD application's API: family files. A family document saved by this
// stand-in is a small XML file (family name, category, structural material, and its types with
// their parameter values); loading reads it back into family and symbol elements. Any other
// file loads as a family of one type, both named after the file.
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
  internal static class FamilyFile
  {
    /// <summary>Loads the family, or only the named type of it; false when the file is missing or nothing new was loaded.</summary>
    internal static bool Load(Document doc, string fileName, string symbolName, out Family family, out FamilySymbol symbol)
    {
      family = null; symbol = null;
      if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName)) return false;
      XElement root = null;
      try { root = XDocument.Load(fileName).Root; } catch (Exception) { }
      if (root?.Name != "Family") root = null;

      string familyName = (string)root?.Attribute("Name") ?? Path.GetFileNameWithoutExtension(fileName);
      var types = root?.Elements("Type").ToList();
      if (types == null || types.Count == 0)
        types = new[] { new XElement("Type", new XAttribute("Name", familyName)) }.ToList();
      if (symbolName != null) types = types.Where(t => (string)t.Attribute("Name") == symbolName).ToList();
      if (types.Count == 0) return false;

      family = doc.Elements.OfType<Family>().FirstOrDefault(f => f.Name == familyName);
      bool loaded = false;
      if (family == null)
      {
        family = doc.AddElement(new Family { Name = familyName });
        if (Enum.TryParse((string)root?.Attribute("Category") ?? string.Empty, out BuiltInCategory category))
          family.FamilyCategory = doc.Settings.Categories.get_Item(category);
        if (Enum.TryParse((string)root?.Attribute("MaterialType") ?? string.Empty, out StructuralMaterialType materialType))
          family.StructuralMaterialType = materialType;
        loaded = true;
      }
      foreach (var type in types)
      {
        string name = (string)type.Attribute("Name");
        Family owner = family;
        symbol = doc.Elements.OfType<FamilySymbol>().FirstOrDefault(s => s.Family == owner && s.Name == name);
        if (symbol != null) continue;
        symbol = doc.AddElement(new FamilySymbol { Name = name, Family = family });
        symbol.Category = family.FamilyCategory;
        foreach (var p in type.Elements("Parameter"))
        {
          Parameter parameter = symbol.LookupParameter((string)p.Attribute("Name"));
          string value = (string)p.Attribute("Value");
          switch ((string)p.Attribute("Kind"))
          {
            case "Integer": parameter.Set(int.Parse(value)); break;
            case "Double": parameter.Set(double.Parse(value, System.Globalization.CultureInfo.InvariantCulture)); break;
            default: parameter.Set(value); break;
          }
        }
        loaded = true;
      }
      return loaded;
    }
  }
}
