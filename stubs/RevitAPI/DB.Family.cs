// Stand-in for the host CAD application's API: family documents and family files. A family
// document saved by this stand-in is a small XML file (family name, category, structural
// material, and its types with their parameters); loading reads it back into family and symbol
// elements. Any other file loads as a family of one type, both named after the file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
  public class FamilyType
  {
    internal FamilyType(string name) { Name = name; }
    public string Name { get; }
  }

  public class FamilyParameter
  {
    internal FamilyParameter(string name, ForgeTypeId spec, bool isInstance) { Name = name; Spec = spec; IsInstance = isInstance; }
    public string Name { get; }
    public ForgeTypeId Spec { get; }
    public bool IsInstance { get; }
  }

  /// <summary>The types and parameters of the family that a family document defines.</summary>
  public class FamilyManager
  {
    internal List<FamilyType> TypeList { get; } = new List<FamilyType>();
    internal List<FamilyParameter> ParameterList { get; } = new List<FamilyParameter>();

    public FamilyType CurrentType { get; set; }

    public FamilyType NewType(string typeName)
    {
      if (TypeList.Any(t => t.Name == typeName)) throw new Exceptions.ArgumentException("A type of that name already exists.");
      var type = new FamilyType(typeName);
      TypeList.Add(type);
      return CurrentType = type;
    }

    public FamilyParameter AddParameter(string parameterName, ForgeTypeId groupTypeId, ForgeTypeId specTypeId, bool isInstance)
    {
      if (ParameterList.Any(p => p.Name == parameterName)) throw new Exceptions.ArgumentException("A parameter of that name already exists.");
      var parameter = new FamilyParameter(parameterName, specTypeId, isInstance);
      ParameterList.Add(parameter);
      return parameter;
    }
  }

  internal static class FamilyFile
  {
    internal static void Save(Document familyDoc, string fileName)
    {
      Family family = familyDoc.OwnerFamily;
      var root = new XElement("Family",
        new XAttribute("Name", Path.GetFileNameWithoutExtension(fileName)),
        new XAttribute("Category", family?.FamilyCategory?.BuiltInCategory.ToString() ?? string.Empty),
        new XAttribute("MaterialType", (family?.StructuralMaterialType ?? StructuralMaterialType.Undefined).ToString()));
      foreach (var type in familyDoc.FamilyManager.TypeList)
        root.Add(new XElement("Type", new XAttribute("Name", type.Name),
          familyDoc.FamilyManager.ParameterList.Select(p => new XElement("Parameter", new XAttribute("Name", p.Name), new XAttribute("Kind", "None")))));
      new XDocument(root).Save(fileName);
    }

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
            case "String": parameter.Set(value); break;
            default: break;
          }
        }
        loaded = true;
      }
      return loaded;
    }
  }
}
