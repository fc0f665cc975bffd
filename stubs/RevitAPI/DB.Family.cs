// Stand-in for the host CAD application's API: family documents and family files. A family
// document saved by this stand-in is a small XML file (family name, category, structural
// material, and the names of its types); loading reads it back into family and symbol elements.
// Any other file loads as a family of one type, both named after the file. A family template is
// such a file that may also hold extrusions, each with the normal of its sketch plane (through the
// origin) and its offsets, which a new family document made from it holds.
using System;
using System.Collections.Generic;
using System.Globalization;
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
    internal FamilyParameter(string name) { Name = name; }
    public string Name { get; }
  }

  /// <summary>The types and parameters of the family that a family document defines.</summary>
  public class FamilyManager
  {
    internal List<FamilyType> TypeList { get; } = new List<FamilyType>();
    private readonly List<FamilyParameter> _parameters = new List<FamilyParameter>();

    public FamilyType NewType(string typeName)
    {
      if (TypeList.Any(t => t.Name == typeName)) throw new Exceptions.ArgumentException("A type of that name already exists.");
      var type = new FamilyType(typeName);
      TypeList.Add(type);
      return type;
    }

    public FamilyParameter AddParameter(string parameterName, ForgeTypeId groupTypeId, ForgeTypeId specTypeId, bool isInstance)
    {
      if (_parameters.Any(p => p.Name == parameterName)) throw new Exceptions.ArgumentException("A parameter of that name already exists.");
      var parameter = new FamilyParameter(parameterName);
      _parameters.Add(parameter);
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
      root.Add(familyDoc.FamilyManager.TypeList.Select(type => new XElement("Type", new XAttribute("Name", type.Name))));
      new XDocument(root).Save(fileName);
    }

    /// <summary>Adds the extrusions of the template file to the family document, each on its own sketch plane.</summary>
    internal static void AddExtrusions(Document familyDoc, string templateFileName)
    {
      XElement root = null;
      try { root = XDocument.Load(templateFileName).Root; } catch (Exception) { }
      foreach (var extrusion in root?.Elements("Extrusion") ?? Enumerable.Empty<XElement>())
      {
        double[] normal = ((string)extrusion.Attribute("Normal")).Split(' ').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
        var plane = SketchPlane.Create(familyDoc, Plane.CreateByNormalAndOrigin(new XYZ(normal[0], normal[1], normal[2]), XYZ.Zero));
        var sketch = familyDoc.AddElement(new Sketch { SketchPlane = plane });
        familyDoc.AddElement(new Extrusion { Sketch = sketch, StartOffset = (double)extrusion.Attribute("StartOffset"), EndOffset = (double)extrusion.Attribute("EndOffset") });
      }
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
        loaded = true;
      }
      return loaded;
    }
  }
}
