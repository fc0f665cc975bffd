/*
 * Keeps a static, process-wide table that maps a material name to a pair of an ALDENOR
 * GARRONOMaterial and a Revit Material, and moves materials in both directions through it. On
 * import, SetFromALDENOR fills the table, then SaveToRevit walks it inside one transaction,
 * matching each entry to a document material by case-insensitive name or creating one with a
 * structural property set. On export, GetMaterial finds the Revit material of an element,
 * ExportMaterial turns it into a GARRONOMaterial keyed by its mapped name, and SaveToALDENOR adds
 * every entry to the model and records Revit unique ids. The table, both name caches and the list
 * of document materials persist across calls until Clear empties them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
  /// <summary>
  /// All state is static, so every caller in the process reads and writes the same table and
  /// caches.
  /// </summary>
  public static class RevitMaterials
  {
    /// <summary>
    /// The material dictionary
    /// </summary>
    private static Dictionary<string, MaterialStructure> _materialTable { get; } =
          new Dictionary<string, MaterialStructure>();

    /// <summary>
    /// To avoid the reiteration over all elements of type material, this list will be the list with all
    /// materials in documents
    /// </summary>
    private static List<Element> _documentMaterials = new List<Element>();

    /// <summary>
    /// ALDENOR material names per Revit material name
    /// </summary>
    private static Dictionary<string, string> _revit2ALDENORNames { get; } =
          new Dictionary<string, string>();

    /// <summary>
    /// Revit material names per ALDENOR material name
    /// </summary>
    private static Dictionary<string, string> _aldenor2RevitNames { get; } =
          new Dictionary<string, string>();

    /// <summary>
    /// Drops every cached entry; without it, materials and Revit elements from an earlier run stay
    /// in the table, and ImportMaterial would keep using the old document material list because it
    /// only reloads that list when it is empty.
    /// </summary>
    public static void Clear()
    {
      _materialTable.Clear();
      _documentMaterials.Clear();
      _revit2ALDENORNames.Clear();
      _aldenor2RevitNames.Clear();
    }

    public static void SetFromALDENOR(IEnumerable<ADVANCEEXCHANGEMODELLib21.IGREXObject> values)
    {
      // Only GARRONOMaterial objects are taken; nameless ones are skipped, and when a name is
      // already in the table the first entry is kept and later duplicates are ignored.
      foreach (var m in values.OfType<ADVANCEEXCHANGEMODELLib21.GARRONOMaterial>())
      {
        if (string.IsNullOrEmpty(m.Name)) continue;

        if (!_materialTable.ContainsKey(m.Name))
        {
          // The Revit side starts null and is filled by ImportMaterial during SaveToRevit.
          _materialTable.Add(m.Name, new MaterialStructure { ALDENORMaterial = m, RevitMaterial = null });
        }
      }
    }

    public static void SaveToALDENOR(ADVANCEEXCHANGEMODELLib21.IGREXModel model)
    {
      // A null model is a no-op.
      if (model == null) return;
      foreach (var materialPair in _materialTable)
      {
        model.AddObject(materialPair.Value.ALDENORMaterial);
        // Entries loaded by SetFromALDENOR have no Revit material until SaveToRevit has run, so no
        // id is stored for them before that.
        if (materialPair.Value.RevitMaterial != null)
        {
          StorageTableUtils.SetALDENORId(materialPair.Value.RevitMaterial.UniqueId,
                        materialPair.Value.ALDENORMaterial, model);
        }
      }
    }

    public static void SaveToRevit(UIApplication app)
    {
      if (app == null) return;

      // ImportMaterial runs inside this callback and calls StartAndCommit again itself when it has
      // to create a material.
      TransactionManager.StartAndCommit(RevitLinkUtils.getActiveDocument(app),
                                  ResourceManager.GetString("R110"),
                                  () =>
                                  {
                                    foreach (var materialPair in _materialTable)
                                    {
                                      // The table key equals the material's name, so
                                      // ImportMaterial finds this same entry rather than adding
                                      // one, and sets RevitMaterial on it before the Insert below
                                      // reads it.
                                      ImportMaterial(materialPair.Value.ALDENORMaterial, app);
                                      StorageTableUtils.Insert(materialPair.Value.RevitMaterial, materialPair.Value.ALDENORMaterial);
                                    }
                                    return true;
                                  },
                                  null);
    }

    /// <summary>
    /// Find a material by name
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public static MaterialStructure GetByKey(string key)
    {
      MaterialStructure r = null;
      // Null, empty or unknown keys give null rather than an exception.
      if (!string.IsNullOrEmpty(key) && _materialTable.ContainsKey(key))
      {
        r = _materialTable[key];
      }

      return r;
    }

    /// <summary>
    /// Import a ALDENOR material in a Revit document
    /// </summary>
    /// <param name="material"></param>
    /// <param name="app"></param>
    private static void ImportMaterial(ADVANCEEXCHANGEMODELLib21.GARRONOMaterial material, UIApplication app)
    {
      // Null input is a no-op, and an entry that already holds a Revit material is left unchanged.
      if (material == null || app == null) return;

      Material revitMaterial = null;

      var materialData = GetByKey(material.Name);
      // A material not yet in the table is registered here, so a direct call also adds an entry.
      if (materialData == null)
      {
        materialData = new MaterialStructure { ALDENORMaterial = material, RevitMaterial = null };
        _materialTable.Add(material.Name, materialData);
      }

      if (materialData != null && materialData.RevitMaterial == null)
      {
        // find a corresponding revit material in one of the open documents
        var revitMaterialName = GetRevitMaterialName(material);
        var doc = RevitLinkUtils.getActiveDocument(app);

        // all materials in opened documents
        if (!_documentMaterials.Any())
        {
          // The model materials are read only on the first import after Clear; later imports reuse
          // this list and see newly created materials only because they are appended below.
          _documentMaterials.AddRange(app.GetElementsFromModel<Material>());
        }

        // compare the names case-insensitively
        string lowerMaterialName = revitMaterialName.ToLowerInvariant();
        // The first name match wins; for example a mapped name "steel s235" matches a Revit
        // material named "Steel S235".
        revitMaterial = _documentMaterials.Where(x => x.Name.ToLowerInvariant().Equals(lowerMaterialName)).FirstOrDefault() as Material;
        if (revitMaterial == null)
        {
          // With no match, a Revit material with the mapped name is created in its own transaction
          // and given a structural property set, reusing an existing set of that name.
          TransactionManager.StartAndCommit(doc,
                                        ResourceManager.GetString("R111"),
                                        () =>
                                        {
                                          ElementId materialId = Material.Create(doc, revitMaterialName);
                                          // The lambda assigns the captured local, so the created
                                          // material is visible here after StartAndCommit returns.
                                          revitMaterial = RevitLinkUtils.GetElement(materialId, doc) as Material;

                                          // structural properties
                                          PropertySetElement propset = CreatePropertySet(doc, material, revitMaterialName);
                                          // CreatePropertySet returns null when no asset can be
                                          // built, and the material is then left without a
                                          // structural aspect.
                                          if (propset != null)
                                          {
                                            revitMaterial.SetMaterialAspectByPropertySet(MaterialAspect.Structural,
                                                                                         propset.Id);
                                          }
                                          return true;
                                        },
                                        null);
          // Appending it lets later imports that map to the same Revit name find it without
          // another query.
          if (revitMaterial != null) _documentMaterials.Add(revitMaterial);
        }
        // A null result is stored as well, so the next call for this entry tries the lookup again.
        materialData.RevitMaterial = revitMaterial;
      }
    }

    /// <summary>
    /// Export a revit material
    /// </summary>
    /// <param name="revitMaterial"></param>
    /// <param name="element"></param>
    /// <returns></returns>
    public static string ExportMaterial(Material revitMaterial, Element element = null)
    {
      string key;
      // The returned key is the mapped ALDENOR name, or the Revit name when no mapping exists; the
      // first Revit material that maps to a key creates the entry, and later materials with the
      // same key reuse it and keep the first Revit material.
      if (revitMaterial != null)
      {
        key = GetALDENORMaterialName(revitMaterial);

        var materialData = GetByKey(key);
        if (materialData == null)
        {
          ADVANCEEXCHANGEMODELLib21.GARRONOMaterial aldenorMaterial = CreateGARRONOMaterial(key);

          var id = revitMaterial.StructuralAssetId;
          // Properties come from the structural asset's property set element when the material has
          // one, and otherwise from the parameters of the material element itself.
          if (id != ElementId.InvalidElementId)
          {
            SetMaterialProperties(RevitLinkUtils.GetElement(id, revitMaterial.Document),
                                  aldenorMaterial,
                                  element);

          }
          else
          {
            SetMaterialProperties(revitMaterial, aldenorMaterial, element);
          }
          materialData = new MaterialStructure { ALDENORMaterial = aldenorMaterial, RevitMaterial = revitMaterial };
          // Keyed by aldenorMaterial.Name, which equals key, so the next GetByKey with the same
          // key finds this entry.
          _materialTable.Add(aldenorMaterial.Name, materialData);
        }
      }
      else
      {
        // materials from wall layers may be reported as the default material of the category,
        // which ends up as null here -> use a default concrete material
        ADVANCEEXCHANGEMODELLib21.GARRONOMaterial aldenorMaterial = CreateGARRONOMaterial("Concrete_25");
        // A new default object is built on every null call, but only the first one is stored; its
        // Revit side stays null, so SaveToALDENOR stores no id for it.
        key = aldenorMaterial.Name;

        var materialData = GetByKey(key);
        if (materialData == null)
        {
          materialData = new MaterialStructure { ALDENORMaterial = aldenorMaterial, RevitMaterial = revitMaterial };
          _materialTable.Add(aldenorMaterial.Name, materialData);
        }
      }
      return key;
    }

    /// <summary>
    /// Get the revit material of a given element
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="reference"></param>
    /// <returns></returns>
    public static Material GetMaterial(Document doc, Reference reference)
    {
      // Subelement references read the material override parameter; whole elements try, in order,
      // the structural layer of a host type, the family instance's structural material or its
      // symbol's parameters, the element's own parameters, and then the category material, giving
      // null when none yields a Material.
      Material revitMaterial = null;
      if (reference.IsSubelement())
      {
        Subelement subelt = doc.GetSubelement(reference);
        // A reference whose subelement cannot be resolved gives null.
        if (subelt == null) return null;

        // get the material parameter
        ElementId materialParameterKey = new ElementId(BuiltInParameter.FAB_OPERATION_MATERIAL_ID_OVERRIDE_PARAM);
        if (subelt.HasParameter(materialParameterKey))
        {
          ElementIdParameterValue paramValue = subelt.GetParameterValue(materialParameterKey) as ElementIdParameterValue;
          Element element = doc.GetElement(paramValue.Value);
          if (element != null)
          {
            revitMaterial = element as Material;
          }
        }
      }
      else
      {
        Element element = doc.GetElement(reference);
        HostObjAttributes type = null;
        // A host type element is used directly, while wall and floor instances go through their
        // type; other hosts leave type null and fall through to the parameter search.
        if (element is HostObject || element is HostObjAttributes)
        {
          if (element is HostObjAttributes)
          {
            type = element as HostObjAttributes;
          }
          else if (element is Wall)
          {
            type = (element as Wall).WallType;
          }
          else if (element is Floor)
          {
            type = (element as Floor).FloorType;
          }

          if (type != null)
          {
            var structure = type.GetCompoundStructure();
            if (structure != null)
            {
              // Only the first layer whose function is Structure is used, so compound structures
              // without such a layer give no material here.
              var layer = structure.GetLayers().Where(x => x.Function == MaterialFunctionAssignment.Structure).FirstOrDefault();
              if (layer != null)
              {
                var el = doc.GetElement(layer.MaterialId);
                if (el != null)
                {
                  revitMaterial = el as Material;
                }
              }
            }
          }
        }
        else if (element is FamilyInstance)
        {
          // for some reason sometime the material is not reported
          var structMaterial = doc.GetElement((element as FamilyInstance).StructuralMaterialId);
          // When StructuralMaterialId resolves to no element, the parameters of the family symbol
          // are searched instead.
          if (structMaterial != null)
          {
            revitMaterial = structMaterial as Material;
          }
          else
          {
            revitMaterial = GetMaterialFromParameters(doc, (element as FamilyInstance).Symbol.Parameters.OfType<Parameter>());
          }
        }
        // Reached when the branches above found nothing, and for elements that are neither hosts
        // nor family instances.
        if (revitMaterial == null)
        {
          revitMaterial = GetMaterialFromParameters(doc, element.Parameters.OfType<Parameter>());
        }

        // try to get a category material -> default one...
        if (revitMaterial == null && element.Category != null)
        {
          // This is the last fallback, and the result can still be null.
          revitMaterial = element.Category.Material;
        }
      }
      return revitMaterial;
    }


    /// <summary>
    /// Get the material parameter of an element
    /// </summary>
    /// <param name="element"></param>
    /// <returns></returns>
    public static Parameter GetMaterialParameter(Element element)
    {
      // Returns the first parameter, in iterator order, whose ElementId value resolves to a
      // Material; parameters without a definition are skipped, and null is returned when none
      // matches.
      var it = element.Parameters.ForwardIterator();
      while (it.MoveNext())
      {
        Parameter p = (Parameter)it.Current;

        if (p.Definition != null && p.StorageType == StorageType.ElementId)
        {
          if (RevitLinkUtils.GetElement(p.AsElementId(), element.Document) is Material) return p;
        }
      }
      return null;
    }

    /// <summary>
    /// Retrieves the ALDENOR Material name, corresponding to the Revit Material name
    /// </summary>
    /// <param name="material"></param>
    /// <returns></returns>
    private static string GetALDENORMaterialName(Material material)
    {
      string result = String.Empty;
      // A null material gives an empty string.
      if (material != null)
      {
        var revitName = material.Name;

        // Each Revit name is looked up in MappingUtils once, and the result is cached, including
        // the fallback to the Revit name itself, so mapping changes take effect only after Clear.
        if (_revit2ALDENORNames.ContainsKey(revitName))
        {
          result = _revit2ALDENORNames[revitName];
        }
        // cache the name
        else
        {
          if (!MappingUtils.GetALDENORMaterial(revitName, out result))
          {
            result = material.Name;
          }
          _revit2ALDENORNames.Add(revitName, result);
        }
      }
      return result;
    }

    /// <summary>
    /// Retrieves the Revit material name, corresponding to a ALDENOR Material name
    /// </summary>
    /// <param name="material"></param>
    /// <returns></returns>
    private static string GetRevitMaterialName(ADVANCEEXCHANGEMODELLib21.GARRONOMaterial material)
    {
      string result = String.Empty;
      // A null material gives an empty string.
      if (material != null)
      {
        string aldenorMaterialName = material.Name;

        // Each ALDENOR name is looked up once and the result is cached, with the ALDENOR name
        // itself as the fallback when MappingUtils has no match.
        if (_aldenor2RevitNames.ContainsKey(aldenorMaterialName))
        {
          result = _aldenor2RevitNames[aldenorMaterialName];
        }
        // cache the name
        else
        {
          if (!MappingUtils.GetRevitMaterial(aldenorMaterialName, out result))
          {
            result = material.Name;
          }
          _aldenor2RevitNames.Add(aldenorMaterialName, result);
        }
      }
      return result;
    }

    /// <summary>
    /// Find the type of a material
    /// </summary>
    /// <param name="matProperties"></param>
    /// <returns></returns>
    private static ADVANCEEXCHANGEMODELLib21.eMaterialType GetGARRONOMaterialType(Element matProperties, Element element = null)
    {
      // Concrete is the default, both for a null property element and when neither check below
      // decides.
      ADVANCEEXCHANGEMODELLib21.eMaterialType type = ADVANCEEXCHANGEMODELLib21.eMaterialType.eMaterialConcrete;
      if (matProperties == null) return type;

      bool found = false;

      // get material type from property set
      var param = matProperties.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_CLASS);
      // The asset class parameter wins when it holds one of the four handled classes; only
      // otherwise does a family instance's structural material type decide, so an asset class of
      // Metal gives steel even for an instance typed Wood.
      if (param != null)
      {
        switch ((StructuralAssetClass)param.AsInteger())
        {
          case StructuralAssetClass.Concrete:
            type = ADVANCEEXCHANGEMODELLib21.eMaterialType.eMaterialConcrete;
            found = true;
            break;

          case StructuralAssetClass.Metal:
            type = ADVANCEEXCHANGEMODELLib21.eMaterialType.eMaterialSteel;
            found = true;
            break;

          case StructuralAssetClass.Wood:
            type = ADVANCEEXCHANGEMODELLib21.eMaterialType.eMaterialTimber;
            found = true;
            break;

          case StructuralAssetClass.Generic:
            type = ADVANCEEXCHANGEMODELLib21.eMaterialType.eOtherMaterial;
            found = true;
            break;
        }
      }

      // get material type from element
      if (!found && element != null && element is FamilyInstance)
      {
        // Aluminum is grouped with steel, and Undefined and Other with concrete; elements that are
        // not family instances keep the default.
        switch ((element as FamilyInstance).StructuralMaterialType)
        {
          case StructuralMaterialType.Steel:
          case StructuralMaterialType.Aluminum:
            type = ADVANCEEXCHANGEMODELLib21.eMaterialType.eMaterialSteel;
            break;
          case StructuralMaterialType.Generic:
            type = ADVANCEEXCHANGEMODELLib21.eMaterialType.eOtherMaterial;
            break;
          case StructuralMaterialType.Undefined:
          case StructuralMaterialType.Concrete:
          case StructuralMaterialType.Other:
          case StructuralMaterialType.PrecastConcrete:
            type = ADVANCEEXCHANGEMODELLib21.eMaterialType.eMaterialConcrete;
            break;
          case StructuralMaterialType.Wood:
            type = ADVANCEEXCHANGEMODELLib21.eMaterialType.eMaterialTimber;
            break;
        }
      }

      return type;
    }

    /// <summary>
    /// Create a GREXmaterial instance based on the AS name
    /// Properties will be set aftrer
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    private static ADVANCEEXCHANGEMODELLib21.GARRONOMaterial CreateGARRONOMaterial(string name = "Concrete_25")
    {
      // Every new material starts as concrete with these fixed values; SetMaterialProperties
      // overwrites the ones for which it finds Revit parameters.
      ADVANCEEXCHANGEMODELLib21.GARRONOMaterial garronoMaterial = new ADVANCEEXCHANGEMODELLib21.GARRONOMaterial()
      {
        MaterialType = ADVANCEEXCHANGEMODELLib21.eMaterialType.eMaterialConcrete,
        Name = name,

        Density = 25000.0,
        Young = 20000000000.0,
        Poisson = 0.2,
        Amort = 4,
        Fck = 25000000.0,
        Fyk = 500000000.0,
        AngleDiff = 0.0005729577951308233,
        ThermalCoef = 0.00001,
        Fu = 0.0,
        Fy = 0.0
      };

      return garronoMaterial;
    }

    /// <summary>
    /// Set material properties from the Revit structural properties
    /// </summary>
    /// <param name="matProperties"></param>
    /// <param name="material"></param>
    private static void SetMaterialProperties(Element matProperties,
                                              ADVANCEEXCHANGEMODELLib21.GARRONOMaterial material,
                                              Element element = null)
    {
      // When either argument is null the object keeps the values set in CreateGARRONOMaterial.
      if (matProperties == null || material == null) return;

      // The type is set first because the strength branches below depend on it.
      material.MaterialType = GetGARRONOMaterialType(matProperties, element);

      Parameter param = null;
      // density
      param = matProperties.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_DENSITY);
      // A missing parameter leaves the value from CreateGARRONOMaterial in place, here and in each
      // step below.
      if (param != null) material.Density = param.AsDouble() / 0.09290304;

      // young modulus
      param = matProperties.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_MODULUS_OF_ELASTICITY);
      if (param != null) material.Young = param.AsDouble() / ExtensionMethods.FEET_2_METER;

      // poisson
      param = matProperties.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_POISSON_RATIO);
      if (param != null) material.Poisson = param.AsDouble();

      // thermal
      param = matProperties.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_THERMAL_EXPANSION_COEFF);
      if (param != null) material.ThermalCoef = param.AsDouble();


      // AngleDiff is reset to zero for every material read from Revit, replacing the creation
      // value.
      material.AngleDiff = 0.0;
      // Concrete gets Fck from the compressive strength and a fixed Fyk; steel gets Fy and Fu;
      // timber and other types keep the strengths set at creation.
      if (material.MaterialType == ADVANCEEXCHANGEMODELLib21.eMaterialType.eMaterialConcrete)
      {
        param = matProperties.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_CONCRETE_COMP_STRENGTH);
        if (param != null) material.Fck = param.AsDouble() / ExtensionMethods.FEET_2_METER;

        material.Fyk = 500000000.0;
      }
      else if (material.MaterialType == ADVANCEEXCHANGEMODELLib21.eMaterialType.eMaterialSteel)
      {

        param = matProperties.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_MIN_STRENGTH);
        if (param != null) material.Fy = param.AsDouble() / ExtensionMethods.FEET_2_METER;

        param = matProperties.get_Parameter(BuiltInParameter.STRUCTURAL_ASSET_MIN_TENSILE_STRENGTH);
        if (param != null) material.Fu = param.AsDouble() / ExtensionMethods.FEET_2_METER;

      }

      // default values for timber without density
      if (material.MaterialType == ADVANCEEXCHANGEMODELLib21.eMaterialType.eMaterialTimber &&
        RevitLinkUtils.ISEQUAL(material.Density, 0.0, 0.000000001))
      {
        // These values apply only when the density parameter was read as zero within 1e-9, and
        // they replace Young, Poisson, Amort and density together.
        material.Young = 14700000.0;
        material.Poisson = 0.0;
        material.Amort = 4.0;
        material.Density = 700.0;
        material.AngleDiff = 0.0;
      }
    }

    /// <summary>
    /// Find the Revit structural asset class corresponding to a specific ALDENOR Material
    /// </summary>
    /// <param name="material"></param>
    /// <returns></returns>
    private static StructuralAssetClass GetStructuralAssetClass(ADVANCEEXCHANGEMODELLib21.GARRONOMaterial material)
    {
      // generic by default
      StructuralAssetClass assetClass = StructuralAssetClass.Generic;
      // Unlisted material types stay Generic, as does eOtherMaterial.
      switch (material.MaterialType)
      {
        case ADVANCEEXCHANGEMODELLib21.eMaterialType.eMaterialConcrete:
          assetClass = StructuralAssetClass.Concrete;
          break;

        case ADVANCEEXCHANGEMODELLib21.eMaterialType.eOtherMaterial:
          assetClass = StructuralAssetClass.Generic;
          break;

        case ADVANCEEXCHANGEMODELLib21.eMaterialType.eMaterialSteel:
          assetClass = StructuralAssetClass.Metal;
          break;

        case ADVANCEEXCHANGEMODELLib21.eMaterialType.eMaterialTimber:
          assetClass = StructuralAssetClass.Wood;
          break;
      }
      return assetClass;
    }

    /// <summary>
    /// Find/create a property set for the revit material
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="material"></param>
    /// <param name="name"></param>
    /// <returns></returns>
    private static PropertySetElement CreatePropertySet(Document doc, ADVANCEEXCHANGEMODELLib21.GARRONOMaterial material,
                                                        string name)
    {
      // Null arguments give null.
      if (doc == null || material == null) return null;

      // search for a property set with the same name
      var ps = doc.GetElementsFromModel<PropertySetElement>().Where(x => x.Name.Equals(name)).FirstOrDefault();
      // An existing property set with exactly this name, compared case-sensitively unlike the
      // material lookup, is reused unchanged, so its values are not updated from the ALDENOR
      // material.
      if (ps != null) return ps;

      StructuralAssetClass assetClass = GetStructuralAssetClass(material);
      StructuralAsset structAsset = null;

      // A failure in the StructuralAsset constructor is caught and gives null, so the caller's new
      // material is left without a structural aspect.
      try
      {
        structAsset = new StructuralAsset(name, assetClass);
      }
      catch (Exception)
      {
      }
      if (structAsset == null) return null;


      // Strengths are set only for concrete and metal assets; wood and generic assets get only the
      // common properties below.
      switch (assetClass)
      {
        case StructuralAssetClass.Concrete:
          structAsset.ConcreteCompression = material.Fck.FeetToMeter();
          break;
        case StructuralAssetClass.Metal:
          structAsset.MinimumYieldStress = material.Fy.FeetToMeter();
          structAsset.MinimumTensileStrength = material.Fu.FeetToMeter();
          break;
        case StructuralAssetClass.Wood:
          break;
      }

      structAsset.SetYoungModulus(material.Young.FeetToMeter());
      structAsset.SetPoissonRatio(material.Poisson);
      // calculate shear
      double shear = 0.00001;
      // The shear modulus is derived as G = E / (2(1 + ν)); for example a converted Young of 200
      // with Poisson 0.25 gives 200 / 2.5 = 80, and a Poisson of exactly -1, which would divide by
      // zero, keeps the fixed small value instead.
      if (material.Poisson != -1)
      {
        shear = material.Young.FeetToMeter() / (2 * (1 + material.Poisson));
      }
      structAsset.SetShearModulus(shear);

      structAsset.Density = material.Density * Math.Pow(1d.FeetToMeter(), 2);
      structAsset.SetThermalExpansionCoefficient(material.ThermalCoef);

      // Creating the element changes doc, so this must run inside the transaction that
      // ImportMaterial opens around it.
      return PropertySetElement.Create(doc, structAsset);
    }

    /// <summary>
    /// Find a material based on the provided parameter collection
    /// </summary>
    /// <param name="doc"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    private static Material GetMaterialFromParameters(Document doc, IEnumerable<Parameter> parameters)
    {
      // Collects the value of every ElementId parameter that resolves to a Material; the query is
      // lazy and runs again for each Any and FirstOrDefault call below.
      var materials = parameters
                      .Where(p => p.StorageType == StorageType.ElementId)
                      .Select(x => RevitLinkUtils.GetElement(x.AsElementId(), doc))
                      .Where(y => y != null).OfType<Material>();
      if (materials.Any())
      {
        // The first material with a non-empty name is preferred, then any first material, and null
        // is returned when no parameter points to a material.
        var m = materials.Where(x => !string.IsNullOrEmpty(x.Name)).FirstOrDefault();
        if (m != null) return m;

        return materials.FirstOrDefault();
      }
      return null;
    }
  }
}
