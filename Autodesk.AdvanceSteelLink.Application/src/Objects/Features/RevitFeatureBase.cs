/*
 * Provides the shared base for features: an owner coordinate system, a Revit reference and an Id,
 * filled from an Advance Steel feature object by SetFromAS. For a beam owner, SetFromAS builds a
 * frame at the beam start. For a plate owner it uses the outer contour's system. Either way it
 * stores the inverse, in feet, as OwnerCS. The round hole subclass places a loaded family instance
 * at each location in a Revit host and adds a void cut. The extended hole subclass carries angle,
 * head diameter, sunk depth and tapping between the exchange model, Advance Steel and its own
 * fields, converting lengths at each step.
 */
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using AsGeometry = Autodesk.AdvanceSteel.Geometry;
using ConstructionTypes = Autodesk.AdvanceSteel.ConstructionTypes;
using Mod = Autodesk.AdvanceSteel.Modelling;
using RevitGeometryUtils = Autodesk.AdvanceSteelLink.Application.Utils.RevitGeometryUtils;


namespace Autodesk.AdvanceSteelLink.Application.Objects.Features
{
    /// <summary>
    /// Reference starts as null, OwnerCS as identity and Id as -1; each keeps that value until
    /// SetFromAS or a subclass assigns it.
    /// </summary>
    public abstract class RevitFeatureBase : RevitObject
    {
        protected RevitFeatureBase() : base()
        {
            Reference = null;
            OwnerCS = AsGeometry.Matrix3d.kIdentity;
            Id = -1;
        }

        public enum FeatureType
        {
            CutOut,
            CuttingPlane,
            Cope,
            Hole
        }

        /// <summary>
        /// SetFromAS sets this to the inverse of the owner's local frame, in feet, so it maps world
        /// points into the owner's frame. It stays identity when the owner is neither a beam nor a
        /// plate.
        /// </summary>
        public AsGeometry.Matrix3d OwnerCS { get; set; }
        public Reference Reference { get; set; }
        public int Id { get; set; }

        public abstract FeatureType FeatType { get; }

        /// <summary>
        /// The base version fails only on a null adapter; overrides can compute more from the
        /// adapter.
        /// </summary>
        public virtual bool CalculateAdditionalParameters<T>(FeatureAdapter<T> adapter) where T : class
        {
            if (adapter == null)
            {
                return false;
            }

            return true;
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            return base.SetFromRevit(doc, reference);
        }

        public virtual void SetFromAS(Document doc, ConstructionTypes.FeatureObject fo)
        {
            var ownerFiler = fo.GetOwner();
            // With no owner, the method returns before Reference and JointTransferID are set.
            if (ownerFiler == null)
                return;


            if (ownerFiler is Mod.Beam)
            {
                var beam = ownerFiler as Mod.Beam;
                // The frame is built from the physical Z at the beam start and the start-to-end
                // direction. y is rebuilt as tmp × z so that it loses any part along z. Example:
                // z=(0,0,1) and a beam from (0,0,0) to (5,0,0) give y=(1,0,0) and tmp=(0,1,0), and
                // y stays (1,0,0).
                var z = beam.PhysCSStart.GetZ().Normalize();
                var p = beam.GetPointAtStart();
                var y = beam.GetPointAtEnd().Subtract(p).Normalize();
                var tmp = z.CrossProduct(y);
                y = tmp.CrossProduct(z);
                var cs = new AsGeometry.Matrix3d();
                // The beam axis becomes the local X axis and tmp the local Y. Only the origin
                // point is converted from millimeters to feet; the axes are directions and are
                // left as they are.
                OwnerCS = cs.SetCoordSystem(p.MMToFeet(), y, tmp, z).GetInverse();
            }
            else
            {
                if (ownerFiler is Plate)
                {
                    Plate plate = ownerFiler as Plate;

                    if (plate is FoldedPlate)
                    {
                        // For a folded plate, only the main fold's contour and normal define the
                        // owner frame.
                        plate = (plate as FoldedPlate).MainFold;
                    }


                    var cont = plate.GetOuterContour(new AsGeometry.Matrix3d(), false);
                    var cs = cont.GetCS(plate.PlateNormal);

                    // The contour system is inverted first, and only then converted to feet.
                    OwnerCS = cs.GetInverse().MMToFeet();
                }
            }


            // The Revit reference is found by the feature's unique id. The feature's role is kept
            // as JointTransferID.
            Reference = SteelElementProperties.GetReference(doc, fo.GetUniqueId());
            JointTransferID = fo.Role;
        }
    }


    /// <summary>
    /// A round hole built in Revit as instances of the AS_EXT_ROUND_HOLE family, loaded from the
    /// family template directory.
    /// </summary>
    public class RevitRoundHole : RevitHole
    {
        public RevitRoundHole()
        {
            HoleType = ADVANCEEXCHANGEMODELLib21.eHoleType.gHoleTypeRound;
        }


        public override string FamilyName
        {
            get { return "AS_EXT_ROUND_HOLE"; }
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            // With no host element, no family instance is created.
            if (element == null)
                return null;
            var doc = app.getActiveDocument();
            // Floors and walls set Depth from their type thickness. Other elements keep the Depth
            // they already have.
            if (element is HostObject)
            {
                double thickness = 0.0;
                if (element is Floor)
                {
                    var floor = element as Floor;
                    var floorType = floor.FloorType;
                    thickness = ParameterUtils.GetParameterValue<double>(
                        floorType.get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM));
                }
                else if (element is Wall)
                {
                    var wall = element as Wall;
                    var wallType = wall.WallType;
                    thickness = ParameterUtils.GetParameterValue<double>(
                        wallType.get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM));
                }

                // A 0.05 margin is added on each side of the host thickness. Example: a wall width
                // of 0.8 gives Depth 0.05 + 0.8 + 0.05 = 0.9.
                Depth = 0.05 + thickness + 0.05;
            }


            FamilyInstance rvtRoundHole = null;
            try
            {
                var fullFilePath = FamilyTemplates.GetDirectory(app) + FamilyName + ".rfa";
                FamilySymbol symbol = RevitFamily.LoadFamily(doc, fullFilePath, FamilyName);
                if (symbol != null)
                {
                    // A family symbol must be active before instances of it can be placed.
                    if (!symbol.IsActive)
                        symbol.Activate();

                    // Each location gets its own instance in its own committed transaction.
                    // rvtRoundHole ends up holding the last instance created.
                    foreach (var locationPoint in Locations)
                    {
                        if (CS != null)
                        {
                            locationPoint.TransformBy(CS);
                            // The point is moved into CS and then shifted 0.05 along the CS Z
                            // axis, the same value as the margin added to Depth.
                            locationPoint.TransformBy(AsGeometry.Matrix3d.GetTranslation(CS.GetZ() * 0.05));
                        }

                        var location = locationPoint;
                        TransactionManager.StartAndCommit(doc, ResourceManager.GetString("R116"), () =>
                        {
                            rvtRoundHole = doc.Create.NewFamilyInstance(location.ToXYZ(), symbol, CS.GetZ().ToXYZ(),
                                null,
                                StructuralType.NonStructural);
                            if (rvtRoundHole != null)
                            {
                                // The family parameters are looked up by the property names of
                                // Diameter and Depth, so the family must define parameters with
                                // those names.
                                var diameter = rvtRoundHole.LookupParameter(this.GetPropertyName(x => x.Diameter));
                                diameter.Set(Diameter);
                                var depth = rvtRoundHole.LookupParameter(this.GetPropertyName(x => x.Depth));
                                depth.Set(Depth);

                                // Regeneration applies the new parameter values before the void
                                // cut is added to the host.
                                doc.Regenerate();

                                if (InstanceVoidCutUtils.CanBeCutWithVoid(element))
                                {
                                    InstanceVoidCutUtils.AddInstanceVoidCut(doc, element, rvtRoundHole);
                                }
                            }

                            return true;
                        });
                    }
                }
            }
            catch (System.Exception)
            {
            }

            // Any exception thrown while loading or placing is caught. The method then returns the
            // last instance created, or null.
            return rvtRoundHole;
        }

        public override void SetFromAS(Document doc, ConstructionTypes.FeatureObject fo)
        {
            base.SetFromAS(doc, fo);
        }


        protected override Autodesk.AdvanceSteel.Contours.Hole CreateHole()
        {
            // Diameter is held in feet; the Advance Steel hole takes millimeters.
            return new Autodesk.AdvanceSteel.Contours.Hole(Diameter.FeetToMM());
        }
    }

    /// <summary>
    /// A hole with extra fields for angle, head diameter, sunk depth and tapping direction. In this
    /// class the lengths are kept in feet.
    /// </summary>
    public class RevitExtendedHole : RevitHole
    {
        public RevitExtendedHole()
        {
            m_Alpha_e = 0.0;
            m_HeadDiameter = 0.0;
            m_SunkDepth = 0.0;
            m_IsTappingRight = false;
        }

        #region Data Members

        private double m_Alpha_e;
        private double m_SunkDepth;
        private double m_HeadDiameter;
        private bool m_IsTappingRight;

        #endregion

        public override string FamilyName
        {
            get
            {
                return "";
            }
        }

        public double Alpha_e
        {
            get { return m_Alpha_e; }
            set { m_Alpha_e = value; }
        }

        public double HeadDiameter
        {
            get { return m_HeadDiameter; }
            set { m_HeadDiameter = value; }
        }

        public double SunkDepth
        {
            get { return m_SunkDepth; }
            set { m_SunkDepth = value; }
        }

        public bool IsTappingRight
        {
            get { return m_IsTappingRight; }
            set { m_IsTappingRight = value; }
        }

        public override ADVANCEEXCHANGEMODELLib21.IGREXObject GetALDENORObject(ADVANCEEXCHANGEMODELLib21.GARRONOModel model)
        {
            // The base object gets the extra fields only when it is not null. Lengths go from feet
            // to meters, Alpha is copied unconverted, and the tapping flag becomes 1 or 0.
            var garronoObject = base.GetALDENORObject(model);
            if (garronoObject != null)
            {
                (garronoObject as ADVANCEEXCHANGEMODELLib21.GARRONOHole).Alpha = Alpha_e;
                (garronoObject as ADVANCEEXCHANGEMODELLib21.GARRONOHole).HeadDiameter = HeadDiameter.FeetToMeter();
                (garronoObject as ADVANCEEXCHANGEMODELLib21.GARRONOHole).SunkDepth = SunkDepth.FeetToMeter();
                (garronoObject as ADVANCEEXCHANGEMODELLib21.GARRONOHole).Tapping = System.Convert.ToInt32(IsTappingRight);
            }

            return garronoObject;
        }

        public override bool SetFromALDENOR(ADVANCEEXCHANGEMODELLib21.IGREXObject garronoObject)
        {
            // Lengths come back from meters to feet. Any nonzero Tapping value becomes true.
            base.SetFromALDENOR(garronoObject);
            var extHole = garronoObject as ADVANCEEXCHANGEMODELLib21.GARRONOHole;
            m_Alpha_e = extHole.Alpha;
            m_HeadDiameter = extHole.HeadDiameter.MeterToFeet();
            m_SunkDepth = extHole.SunkDepth.MeterToFeet();

            m_IsTappingRight = System.Convert.ToBoolean(extHole.Tapping);
            return true;
        }

        public override void SetFromAS(Document doc, ConstructionTypes.FeatureObject fo)
        {
            base.SetFromAS(doc, fo);
            // The feature must be a connection hole feature whose hole is an ExtendedHole. Its
            // millimeter lengths are stored in feet.
            var hole = ((fo as Autodesk.AdvanceSteel.Connection.ConnectionHoleFeature).Hole) as
                Autodesk.AdvanceSteel.Contours.ExtendedHole;
            m_Alpha_e = hole.Alpha_e;
            m_SunkDepth = hole.SunkDepth.MMToFeet();
            m_HeadDiameter = hole.HeadDiameter.MMToFeet();
            m_IsTappingRight = hole.IsTappingRight;
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            return null;
        }

        protected override Autodesk.AdvanceSteel.Contours.Hole CreateHole()
        {
            // The exchange hole type is mapped one to one onto an Advance Steel extended hole
            // type. A type with no case leaves extendedHole null, and null is returned. Example:
            // gHoleTypeCountersunk gives extCountersunkHole, with Diameter, HeadDiameter and
            // SunkDepth converted from feet to millimeters.
            Autodesk.AdvanceSteel.Contours.ExtendedHole extendedHole = null;


            switch (HoleType)
            {
                case ADVANCEEXCHANGEMODELLib21.eHoleType.gHoleTypeAngular:
                    extendedHole =
                        new Autodesk.AdvanceSteel.Contours.ExtendedHole(Autodesk.AdvanceSteel.Contours.Hole.eHoleType
                            .extAngularRefHole);
                    break;
                case ADVANCEEXCHANGEMODELLib21.eHoleType.gHoleTypeCountersunk:
                    extendedHole =
                        new Autodesk.AdvanceSteel.Contours.ExtendedHole(Autodesk.AdvanceSteel.Contours.Hole.eHoleType
                            .extCountersunkHole);
                    break;
                case ADVANCEEXCHANGEMODELLib21.eHoleType.gHoleTypeSquare:
                    extendedHole =
                        new Autodesk.AdvanceSteel.Contours.ExtendedHole(Autodesk.AdvanceSteel.Contours.Hole.eHoleType
                            .extSquareHole);
                    break;
                case ADVANCEEXCHANGEMODELLib21.eHoleType.gHoleTypeRound:
                    extendedHole =
                        new Autodesk.AdvanceSteel.Contours.ExtendedHole(Autodesk.AdvanceSteel.Contours.Hole.eHoleType
                            .extRoundHole);
                    break;
                case ADVANCEEXCHANGEMODELLib21.eHoleType.gHoleTypeRoundRefHole:
                    extendedHole =
                        new Autodesk.AdvanceSteel.Contours.ExtendedHole(Autodesk.AdvanceSteel.Contours.Hole.eHoleType
                            .extRoundRefHole);
                    break;
                case ADVANCEEXCHANGEMODELLib21.eHoleType.gHoleTypeSlotted:
                    extendedHole =
                        new Autodesk.AdvanceSteel.Contours.ExtendedHole(Autodesk.AdvanceSteel.Contours.Hole.eHoleType
                            .extSlottedHole);
                    break;
                case ADVANCEEXCHANGEMODELLib21.eHoleType.gHoleTypeSquareRefHole:
                    extendedHole =
                        new Autodesk.AdvanceSteel.Contours.ExtendedHole(Autodesk.AdvanceSteel.Contours.Hole.eHoleType
                            .extSquareRefHole);
                    break;
            }

            if (extendedHole != null)
            {
                extendedHole.Alpha_e = Alpha_e;
                extendedHole.Diameter = Diameter.FeetToMM();
                extendedHole.HeadDiameter = HeadDiameter.FeetToMM();
                extendedHole.IsTappingRight = IsTappingRight;
                extendedHole.SunkDepth = SunkDepth.FeetToMM();
            }


            return extendedHole;
        }
    }
}
