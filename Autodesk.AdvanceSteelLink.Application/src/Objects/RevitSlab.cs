/*
 * Holds a floor slab in Revit feet and converts it to and from the exchange model's meters.
 * SetFromRevit reads a Revit floor's contour, offset, thickness, name and number, and
 * GetALDENORObject writes these to a new exchange slab. SetFromALDENOR reads them back from an
 * exchange slab, and CreateToRevit builds a Revit floor from them. Features go through a shared
 * FeaturesManager that is pointed at the current exchange slab before each transfer.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteelLink.Application.Objects.Features;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using Document = Autodesk.Revit.DB.Document;
using TransactionManager = Autodesk.AdvanceSteelLink.Application.Utils.TransactionManager;
using Vector3d = Autodesk.AdvanceSteel.Geometry.Vector3d;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
  public class RevitSlab : RevitObject
  {
    private FeaturesManager<GARRONOSlab> _featManager;
    /// <summary>
    /// Contour, Thickness and Offset are kept in feet, and conversion to meters happens only at the
    /// exchange-model boundary.
    /// </summary>
    public Polyline3d Contour { get; set; }
    public string Role { get; set; }
    public string Name { get; set; }
    public double Thickness { get; set; }
    public double Offset { get; set; }
    public Vector3d Normal
    {
      get { return this.Contour.Normal; }
    }
    public int Number { get; set; }

    public RevitSlab()
    {
      Contour = new Polyline3d();
      Name = string.Empty;
      // Default thickness of 0.2 feet, used when no thickness is read from Revit or the exchange
      // model.
      Thickness = 0.2;
      Offset = 0;
      Role = "Standard";
      _featManager = new FeaturesManager<GARRONOSlab>();
    }

    public override IGREXObject GetALDENORObject(GARRONOModel model)
    {
      var slab = new GARRONOSlab();

      SetInfo(slab);

      var lvl = RevitLevels.GetLevelByName(this.LevelId);
      // A resource string stands in for the folder level name when the Revit level has no
      // exchange-model counterpart.
      string lvlName = lvl.ALDENORLevel != null ? lvl.ALDENORLevel.Name : ResourceManager.GetString("R210");

      slab.Folder = ResourceManager.GetString("R140") + "/" + lvlName + "/" + model.ProjectName;
      slab.Normal = this.Normal.ToGeometryVector();
      slab.Thickness = this.Thickness.FeetToMeter();
      slab.Offset = this.Offset.FeetToMeter();
      slab.AddPolyline(this.Contour.FeetToMeter());
      slab.Role = this.Role;
      slab.Name = this.Name;
      slab.Number = this.Number;

      // Features are saved against the new slab before the slab itself is added to the model.
      _featManager.SetAdapter(new SlabAdapter(slab));
      _featManager.SaveToALDENOR(model);

      model.AddObject(slab);

      return slab;
    }

    public override bool SetFromALDENOR(IGREXObject garronoObject)
    {
      base.SetFromALDENOR(garronoObject);

      var floor = (GARRONOSlab)garronoObject;

      this.Contour = ((IGREXSurface)floor).ToPolyline().MeterToFeet();
      this.Thickness = floor.Thickness.MeterToFeet();
      this.Name = floor.Name;
      this.Offset = floor.Offset.MeterToFeet();
      this.Number = floor.Number;

      _featManager.SetAdapter(new SlabAdapter(floor));
      _featManager.SetFromALDENOR();

      return true;
    }

    public override bool SetFromRevit(Document doc, Reference reference)
    {
      base.SetFromRevit(doc, reference);

      var el = doc.GetElement(reference);
      if (el == null)
        return false;

      // Features are read with an identity transform, so their coordinates stay in Revit's model
      // space.
      _featManager.SetFromRevit(doc, reference, Autodesk.AdvanceSteel.Geometry.Matrix3d.kIdentity, true);

      var floor = (Floor)el;

      double offset = 0;
      // The offset comes back through ref, and a null contour leaves the previous contour in
      // place.
      var contour = RevitGeometryUtils.GetContourFromHostObject(el as HostObject, ref offset);
      if (contour != null)
        this.Contour = contour;

      this.Offset = offset;

      var par = el.get_Parameter(BuiltInParameter.STRUCTURAL_FLOOR_CORE_THICKNESS);//it's in feet
      if (par != null)
      {
        this.Thickness = par.AsDouble();
      }

      this.Name = floor.Name;

      par = el.get_Parameter(BuiltInParameter.STRUCTURAL_ELEMENT_CODE_NUMBER);
      if (par != null)
      {
        this.Number = par.AsInteger();
      }

      return true;
    }

    public override Element CreateToRevit(UIApplication app, Element element)
    {
      Floor flr = null;

      Document doc = RevitLinkUtils.getActiveDocument(app);

      try
      {
        var curves = this.Contour.ToCurveLoop().ToCurveArray();
        // With no curves no floor can be made, so the method stops before looking up a type or
        // level.
        if (curves.IsEmpty)
          return null;

        Point3d ptMin, ptMax;
        this.Contour.GetExtents(out ptMin, out ptMax);

        double minZ = ptMin.z;

        double maxZ = ptMax.z;

        var type = RevitSymbols.GetOrCreateSymbol<FloorType>(app, this);
        if (type == null)
          return null;

        // The level is chosen from the contour's lowest and highest Z, taken from its extents.
        var level = RevitLevels.GetRevitLevel(app, minZ, maxZ);
        if (level == null)
          return null;

        flr = Floor.Create(doc, new List<CurveLoop>() { this.Contour.ToCurveLoop() }, type.Id, level.Id, true, null, 0.0);

        if (flr == null)
          return null;

        // Regenerates before the height parameter is set on the new floor.
        doc.Regenerate();

        var param = flr.get_Parameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM);
        // Height above level = minZ − level elevation + Offset + Thickness; for example, minZ 10,
        // elevation 8, offset 0 and thickness 0.5 give 2.5 ft.
        param.Set(minZ - level.ProjectElevation + this.Offset + this.Thickness);

        param = flr.get_Parameter(BuiltInParameter.STRUCTURAL_ELEMENT_CODE_NUMBER);
        param.Set(this.Number);

        _featManager.CreateToRevit(doc, new Reference(flr));
      }
      catch (Exception)
      {
        // Any failure deletes a floor that was already created, so no partial element is left
        // behind, and the method returns null.
        if (flr != null && flr.IsValidObject)
          doc.Delete(flr.Id);
        flr = null;
      }
      return flr;
    }

    public override Autodesk.AdvanceSteelLink.Mapping.SyncObjectType SyncType
    {
      get
      {
        return Autodesk.AdvanceSteelLink.Mapping.SyncObjectType.Slab;
      }
    }
  }
}
