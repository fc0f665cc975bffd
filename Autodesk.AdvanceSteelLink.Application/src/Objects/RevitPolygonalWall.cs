/*
 * Carries a wall defined by a planar polygon contour between Revit and the ALDENOR exchange model.
 * SetFromRevit and SetFromALDENOR fill the inherited contour, end points, thickness and name, plus
 * Offset, holding lengths in feet. GetALDENORObject converts those lengths to meters when writing.
 * The inherited features manager is pointed at the exchange wall through a WallAdapter before its
 * features are saved or read. CreateToRevit rebuilds a structural profile wall from the contour,
 * assigns a wall type, and ties base and top to levels picked from the contour's height range.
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
using System.Linq;
using System.Text;
using WallType = Autodesk.Revit.DB.WallType;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    internal class RevitPolygonalWall : RevitWall
    {
        /// <summary>
        /// Read-only and taken from the contour, so it follows any replacement of Contour.
        /// </summary>
        public Vector3d Normal => Contour.Normal;
        /// <summary>
        /// Distance in feet along the normal, set from GetContourFromHostObject or the exchange
        /// wall; CreateToRevit adds half the thickness to it.
        /// </summary>
        public double Offset { get; set; }

        public RevitPolygonalWall()
        {
        }

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            GARRONOWall aldenorWall = new GARRONOWallClass();
            SetInfo(aldenorWall);
            // The folder path joins a resource string, the level's exchange name (or a resource
            // fallback when the level has none) and the project name.
            Utils.LevelStructure level = Utils.RevitLevels.GetLevelByName(LevelId);
            string levelFolderName = level.ALDENORLevel != null ? level.ALDENORLevel.Name : ResourceManager.GetString("R210");
            aldenorWall.Folder = $"{ResourceManager.GetString("R141")}/{levelFolderName}/{model.ProjectName}";
            aldenorWall.CADStartPoint = Autodesk.AdvanceSteelLink.Application.Utils.ExtensionMethods.FeetToMeter(StartPoint).ToGeometryPoint();
            aldenorWall.CADEndPoint = Autodesk.AdvanceSteelLink.Application.Utils.ExtensionMethods.FeetToMeter(EndPoint).ToGeometryPoint();
            aldenorWall.Normal = Normal.ToGeometryVector();
            aldenorWall.Thickness = Thickness.FeetToMeter();
            aldenorWall.Offset = Offset.FeetToMeter();
            aldenorWall.AddPolyline(Contour.FeetToMeter());
            aldenorWall.Role = Role;
            aldenorWall.Name = Name;

            // The adapter binds the manager to this new wall before SaveToALDENOR writes its
            // features; the wall itself is added to the model afterwards.
            _featManager.SetAdapter(new Features.WallAdapter(aldenorWall));
            _featManager.SaveToALDENOR(model);

            model.AddObject(aldenorWall);
            return aldenorWall;
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            base.SetFromALDENOR(garronoObject);

            GARRONOWall aldenorWall = (GARRONOWall)garronoObject;
            // The contour is read through the wall's surface interface, and every length is
            // converted back from meters to feet.
            Contour = ((IGREXSurface)aldenorWall).ToPolyline().MeterToFeet();
            StartPoint = aldenorWall.CADStartPoint.ToPoint3d().MeterToFeet();
            EndPoint = aldenorWall.CADEndPoint.ToPoint3d().MeterToFeet();
            Thickness = aldenorWall.Thickness.MeterToFeet();
            Name = aldenorWall.Name;
            Offset = aldenorWall.Offset.MeterToFeet();

            _featManager.SetAdapter(new Features.WallAdapter(aldenorWall));
            _featManager.SetFromALDENOR();

            return true;
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);

            var rvtElement = doc.GetElement(reference);
            if (!(rvtElement is Wall))
                return false;

            // Features are read first, with an identity transform, before any wall geometry.
            _featManager.SetFromRevit(doc, reference, Matrix3d.kIdentity, true);

            Wall wall = rvtElement as Wall;

            double offset = 0.0;
            // offset is filled through the ref argument. When no contour comes back, the previous
            // Contour stays but Offset is still overwritten.
            var polylineContour = RevitGeometryUtils.GetContourFromHostObject(rvtElement as HostObject, ref offset);
            if (polylineContour != null)
            {
                Contour = polylineContour;
            }

            Offset = offset;

            Curve curve = (wall.Location as LocationCurve).Curve;
            // End points stay in Revit's feet; conversion to meters happens only when writing to
            // the exchange model.
            StartPoint = RevitLinkUtils.GetCurveEndPoint(curve, 0).ToPoint3d();
            EndPoint = RevitLinkUtils.GetCurveEndPoint(curve, 1).ToPoint3d();

            // Width comes from the wall type; if the parameter is missing, the previous Thickness
            // (0.2 from the constructor on a new object) remains.
            Parameter thicknessParameter = wall.WallType.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM);

            if (thicknessParameter != null)
            {
                Thickness = thicknessParameter.AsDouble();
            }
            Name = wall.Name;

            return true;
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            Wall rvtWall = null;
            try
            {
                // The plane passes through the first vertex and is shifted along the normal by
                // Offset plus half the thickness. With Offset 0 and Thickness 0.2, the contour is
                // projected onto a plane 0.1 along the normal.
                Autodesk.AdvanceSteel.Geometry.Plane projPlane = new Autodesk.AdvanceSteel.Geometry.Plane(Contour.Vertices.FirstOrDefault(), Contour.Normal);
                projPlane.TransformBy(Matrix3d.GetTranslation(new Vector3d(projPlane.Normal * (Offset + (Thickness / 2.0)))));
                Contour.Project(projPlane, projPlane.Normal);
                IList<Autodesk.Revit.DB.Curve> curves = Contour.ToCurveLoop().ToList();
                if (curves.Count == 0)
                    return null;

                Document doc = RevitLinkUtils.getActiveDocument(app);

                // The curve-list overload of Wall.Create builds a profile wall, here flagged as
                // structural.
                rvtWall = Wall.Create(doc, curves, true);
                if (rvtWall == null)
                    return null;

                doc.Regenerate();

                WallType rvtWallType = RevitSymbols.GetOrCreateSymbol<WallType>(app, this);
                if (rvtWallType == null)
                    return null;
                rvtWall.WallType = rvtWallType;

                //get min and max from contour
                Point3d min;
                Point3d max;
                Contour.GetExtents(out min, out max);
                double minZ = min.z;
                double maxZ = max.z;
                //same level and offset top and base as contour
                Level levelTop = RevitLevels.GetRevitLevel(app, maxZ, 0);
                if (levelTop == null)
                    return null;
                Level levelBase = RevitLevels.GetRevitLevel(app, minZ, 0);
                if (levelBase == null)
                    return null;

                // Base and top are tied to levels found from the contour's extents. For minZ 10
                // and a base level at project elevation 8, the base offset is 2; the top offset
                // works the same way with maxZ.
                rvtWall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).Set(levelTop.Id);
                rvtWall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).Set(levelBase.Id);
                rvtWall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(minZ - levelBase.ProjectElevation);
                rvtWall.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).Set(maxZ - levelTop.ProjectElevation);

                _featManager.CreateToRevit(doc, new Reference(rvtWall));
            }
            catch (Exception)
            {
                // On an exception, a wall already created is deleted so no partly configured wall
                // stays in the document.
                if (rvtWall != null && rvtWall.IsValidObject)
                    rvtWall.Document.Delete(rvtWall.Id);
                return null;
            }

            return rvtWall;
        }

        public override SyncObjectType SyncType => SyncObjectType.Wall;
    }
}
