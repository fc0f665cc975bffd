/*
 * Converts a box-shaped footing between a Revit family instance and a GARRONO footing object. The
 * length, width, height, rotation angle and origin properties hold the state in between.
 * SetFromRevit and SetFromALDENOR fill those properties from one side, and GetALDENORObject and
 * CreateToRevit build the object on the other side from them. Revit values are read in feet and
 * stored in meters, while GARRONO values are read in meters and stored in feet, so the unit of the
 * properties follows the reader that ran last. CreateToRevit places the instance, then sets level
 * offset, material and angle, in that order.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public class RevitFootingI : RevitObject
    {
        /// <summary>
        /// Defaults give a 0.8 by 0.8 by 0.4 block at the coordinate origin with no rotation;
        /// SetFromRevit reuses these dimension values when a read gives zero.
        /// </summary>
        public RevitFootingI()
        {
            Length = 0.8; //m
            Width = 0.8; //m
            Height = 0.4; //m
            Angle = 0.0; //radians
            Origin = new XYZ();
        }

        #region public methods

        /// <summary>
        /// Builds a new GARRONO footing from the current properties, adds it to the given model and
        /// returns it.
        /// </summary>
        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            GARRONOFootingI garronoFootingI = new GARRONOFootingIClass();
            SetInfo(garronoFootingI);

            // When the level or its GARRONO level is missing, a localized fallback name keeps the
            // folder path at three parts.
            LevelStructure levelStructure = RevitLevels.GetLevelByName(LevelId);
            string levelName = (levelStructure != null && levelStructure.ALDENORLevel != null) ? levelStructure.ALDENORLevel.Name : ResourceManager.GetString("R210"); // "Not split by level";

            // set folder structure in AS - Revit - Footings - RevitProject
            garronoFootingI.Folder = ResourceManager.GetString("R138") + "/" + levelName + "/" + model.ProjectName;

            // put_Volume takes width before length, unlike the order the properties are usually
            // listed in.
            garronoFootingI.put_Volume(Width, Length, Height); //m
            garronoFootingI.Origin = Origin.ToGeometryPoint();
            garronoFootingI.Angle = Angle;

            model.AddObject(garronoFootingI);

            return garronoFootingI;
        }

        /// <summary>
        /// Copies a GARRONO footing into the properties after the base class copies the shared
        /// info; it returns true without checking the values read.
        /// </summary>
        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            base.SetFromALDENOR(garronoObject);

            // The cast throws if the object passed is not a GARRONO footing.
            GARRONOFootingI garronoFootingI = (GARRONOFootingI)garronoObject;
            double length, width, height;

            // get_Volume also yields width first, mirroring put_Volume.
            garronoFootingI.get_Volume(out width, out length, out height); //m
            Length = length.MeterToFeet(); //ft
            Width = width.MeterToFeet(); //ft
            Height = height.MeterToFeet(); //ft
            Origin = garronoFootingI.Origin.ToXYZ().MeterToFeet();

            Angle = garronoFootingI.Angle; //radians

            return true;
        }

        /// <summary>
        /// Reads dimensions, origin and angle from a Revit footing; it returns false only when the
        /// reference resolves to no element.
        /// </summary>
        public override bool SetFromRevit(Document doc, Reference reference)
        {
            base.SetFromRevit(doc, reference);

            Element elem = doc.GetElement(reference);
            if (elem == null) return false;

            // The cast throws if the element is not a family instance.
            FamilyInstance familyInstance = (FamilyInstance)elem;

            Parameter parameter = null;

            // Width and length are looked up on the type first and then on the instance, so a type
            // value wins when both exist.
            parameter = familyInstance.Symbol.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_WIDTH);
            if (parameter == null)
            {
                parameter = familyInstance.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_WIDTH);
            }
            Width = ParameterUtils.GetParameterValue<double>(parameter).FeetToMeter();

            parameter = familyInstance.Symbol.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_LENGTH);
            if (parameter == null)
            {
                parameter = familyInstance.get_Parameter(BuiltInParameter.STRUCTURAL_FOUNDATION_LENGTH);
            }
            Length = ParameterUtils.GetParameterValue<double>(parameter).FeetToMeter();

            // Thickness is searched by name in the opposite order, instance before type.
            parameter = familyInstance.ParameterByName("Thickness");
            if (parameter == null)
            {
                parameter = familyInstance.Symbol.ParameterByName("Thickness");
            }
            // Without a thickness parameter, height is derived from the computed volume over the
            // footprint; for example 1.2 m³ on 2 m by 1.5 m gives 1.2 / 3.0 = 0.4 m.
            if (parameter == null)
            {
                parameter = familyInstance.get_Parameter(BuiltInParameter.HOST_VOLUME_COMPUTED);
                double volume = ParameterUtils.GetParameterValue<double>(parameter).FeetCubeToMeterCube();
                // These checks keep the division off an empty footprint or missing volume, leaving
                // Height at its earlier value.
                if (!Length.ISEQUAL(0.0) && !Width.ISEQUAL(0.0) && !volume.ISEQUAL(0.0))
                {
                    Height = volume / (Length * Width);
                }
            }
            else
            {
                Height = ParameterUtils.GetParameterValue<double>(parameter).FeetToMeter();
            }

            // A dimension still zero falls back to the constructor default so a failed read does
            // not yield an empty volume.
            if (Length.ISEQUAL(0.0))
            {
                Length = 0.8;
            }

            if (Width.ISEQUAL(0.0))
            {
                Width = 0.8;
            }

            if (Height.ISEQUAL(0.0))
            {
                Height = 0.4;
            }

            // GetOrigin works in feet, so the point is converted here to match the meter
            // dimensions.
            Origin = GetOrigin(familyInstance).FeetToMeter();

            // Only point-based instances update Angle; otherwise it keeps its earlier value.
            if (familyInstance.Location != null && familyInstance.Location is LocationPoint)
            {
                Angle = (familyInstance.Location as LocationPoint).Rotation; //radians
            }

            return true;
        }

        /// <summary>
        /// Creates the Revit footing from the stored properties, returning null when no symbol is
        /// obtained or the instance is not created; the element argument is not read.
        /// </summary>
        public override Element CreateToRevit(UIApplication app, Element element)
        {
            Document document = app.getActiveDocument();
            Level level = null;
            // A level found by LevelId is preferred; otherwise RevitLevels picks one from the
            // origin height.
            LevelStructure levelStructure = RevitLevels.GetLevelByName(LevelId);
            if (levelStructure != null)
            {
                level = levelStructure.RevitLevel as Level;
            }
            else
            {
                level = RevitLevels.GetRevitLevel(app, Origin.Z, 0.0);
            }
            FamilySymbol familySymbol = RevitSymbols.GetOrCreateSymbol<FamilySymbol>(app, this);
            if (familySymbol == null) return null;

            // Revit requires a family symbol to be active before instances of it can be placed.
            if (!familySymbol.IsActive)
            {
                familySymbol.Activate();
            }

            FamilyInstance familyInstance = document.Create.NewFamilyInstance(Origin, familySymbol, level, StructuralType.Footing);
            if (familyInstance == null) return null;

            // Offset and rotation both read the stored Origin, so it must still be the point the
            // instance was placed at.
            SetOffset(familyInstance, level);
            SetMaterial(familyInstance);
            SetAngle(familyInstance);

            return familyInstance;
        }

        #endregion

        #region public properties

        /// <summary>
        /// Length - FootingI
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// Width - FootingI
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Height - FootingI
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Angle in radians - FootingI
        /// </summary>
        public double Angle { get; set; }

        /// <summary>
        /// Origin Coordinates - FootingI
        /// </summary>
        public XYZ Origin { get; set; }

        /// <summary>
        /// Sync cast type - ALDENOR to Revit
        /// </summary>
        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.FootingI; }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Gets Footing origin - Revit to ALDENOR
        /// </summary>
        private XYZ GetOrigin(FamilyInstance element)
        {
            // Starts from the location point, or the zero point when the instance has no location.
            XYZ origin = new XYZ();
            Location location = element.Location;
            if (location == null) return origin;
            if (location is LocationPoint)
            {
                origin = ((LocationPoint)location).Point;
            }
            View view = RevitLinkUtils.App.ActiveUIDocument.Document.ActiveView;
            BoundingBoxXYZ boundingBoxXYZ = element.get_BoundingBox(view);
            if (boundingBoxXYZ == null) return origin;
            // Only X and Y are tested; an origin outside the box in plan is replaced by the box
            // center while its Z is kept.
            if (origin.X.ISSMALLER(boundingBoxXYZ.Min.X) ||
                boundingBoxXYZ.Max.X.ISSMALLER(origin.X) ||
                origin.Y.ISSMALLER(boundingBoxXYZ.Min.Y) ||
                boundingBoxXYZ.Max.Y.ISSMALLER(origin.Y))
            {
                //bug in origin being outside of bounding box
                double z = origin.Z;
                origin = RevitLinkUtils.GetMidPoint(boundingBoxXYZ.Min, boundingBoxXYZ.Max);
                origin = new XYZ(origin.X, origin.Y, z);
            }
            double maxz = boundingBoxXYZ.Max.Z;
            double minz = boundingBoxXYZ.Min.Z;
            // A Z outside the box height is moved to the box top; for example with the box from 0
            // to 1.5 and origin Z of -2, the result Z is 1.5.
            if (origin.Z > maxz || origin.Z < minz)
            {
                origin = new XYZ(origin.X, origin.Y, maxz);
            }
            return origin;
        }

        /// <summary>
        /// Writes the origin height above the level as the base offset; for example origin Z 3.5 on
        /// a level at 3.0 gives 0.5. Nothing is written when the element or level is null.
        /// </summary>
        private void SetOffset(FamilyInstance element, Level level)
        {
            Parameter parameter = null;
            if (element != null && level != null)
            {
                double levelElevation = level.ProjectElevation;
                parameter = element.get_Parameter(BuiltInParameter.FAMILY_BASE_LEVEL_OFFSET_PARAM);
                ParameterUtils.SetParameterValue<double>(ref parameter, Origin.Z - levelElevation);
            }
        }

        /// <summary>
        /// Rotates the placed instance about a vertical line through Origin by Angle, plus a
        /// quarter turn when the instance faces the Y axis; for example Angle 0.3 facing Y gives
        /// 0.3 + 1.5708 = 1.8708 rad.
        /// </summary>
        private void SetAngle(FamilyInstance element)
        {
            double angle = 0.0;
            if (element.FacingOrientation.IsAlmostEqualTo(XYZ.BasisY)) //possible change from revit
            {
                angle = Math.PI / 2;
            }

            angle = angle + Angle;

            LocationPoint locationPoint = (LocationPoint)element.Location;
            // A zero total angle skips the rotation call entirely.
            if (locationPoint != null && !angle.ISEQUAL(0.0))
            {
                var axis = Line.CreateUnbound(Origin, XYZ.BasisZ); // start at origin and go up
                if (axis != null)
                {
                    locationPoint.Rotate(axis, angle);
                }
            }
        }

        #endregion
    }
}
