/*
 * Carries a Revit element with no specific mapping into the exchange model as a named special
 * part. SetFromRevit exports the element's geometry to a SAT file, and GetALDENORObject links that
 * file to the part only if the export succeeded. No Revit element is ever created from such a
 * part.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Text.RegularExpressions;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
  class RevitSpecialPart : RevitObject
  {
    public string Name { get; set; }
    public string Role { get; set; }
    /// <summary>
    /// Set by SetFromRevit from the exporter's result, and decides whether GetALDENORObject links
    /// the SAT file.
    /// </summary>
    private bool _wasExported;
    private string _filePath;

    public RevitSpecialPart()
    {
      Name = string.Empty;
      Role = "Standard";
      _wasExported = false;
      _filePath = string.Empty;
    }

    public override IGREXObject GetALDENORObject(GARRONOModel model)
    {
      GARRONOSpecialPart part = new GARRONOSpecialPartClass();
      SetInfo(part);
      part.Name = Name;
      part.Role = Role;

      // The file is found under the exporter's current SavePath, combined with the name stored
      // when the element was read.
      if (_wasExported)
        RevitLinkUtils.LinkWithExternalReference(part, model, System.IO.Path.Combine(AcisExporter.Instance.SavePath, _filePath));

      model.AddObject(part);
      return part;
    }

    public override bool SetFromALDENOR(IGREXObject garronoObject)
    {
      base.SetFromALDENOR(garronoObject);
      var part = (GARRONOSpecialPart)garronoObject;
      Name = part.Name;
      return true;
    }

    public override bool SetFromRevit(Document doc, Reference reference)
    {
      base.SetFromRevit(doc, reference);

      var el = doc.GetElement(reference);
      if (el == null)
        return false;

      Name = el.Name;

      var regex = new Regex("Revit");
      // Every occurrence of "Revit" is removed from the element's class name, so an element of
      // class FamilyInstance with id 1234 gives FamilyInstance_1234.sat.
      var name = regex.Replace(el.GetType().Name, "");
      _filePath = name + "_" + el.Id.ToString() + ".sat";

      _wasExported = AcisExporter.Instance.Export(el, AcisExporter.Instance.SavePath, _filePath);

      return true;
    }

    public override Element CreateToRevit(UIApplication app, Element element)
    {
      // Returns null, so special parts read from the exchange model produce no Revit element.
      return null;
    }

    public override Autodesk.AdvanceSteelLink.Mapping.SyncObjectType SyncType
    {
      get
      {
        return Autodesk.AdvanceSteelLink.Mapping.SyncObjectType.SpecialPart;
      }
    }
  }
}
