/*
 * Slotted hole that adds a slot Length to the base hole data and places Revit family instances at
 * each location. CreateToRevit first derives Depth from the host wall or floor thickness. It then
 * loads and activates the family symbol, and for each location opens its own transaction to create
 * an instance, set its Diameter, Depth and Length parameters, regenerate, and cut the host with
 * the void. The exchange and Advance Steel overrides run the base version first and then add
 * Length. For 2D slots, SetFromAS also turns the CS axes a quarter turn.
 */
using System;
using System.Text;
using System.Linq.Expressions;
using System.Windows.Media.Media3D;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.Exceptions;

using Autodesk.AdvanceSteel.Geometry;
using Asc = Autodesk.AdvanceSteel.ConstructionTypes;
using Asca = Autodesk.AdvanceSteel.CADAccess;
using Asg = Autodesk.AdvanceSteel.Geometry;
using Asx = Autodesk.AdvanceSteel.Contours;
using Asd = Autodesk.AdvanceSteel.DocumentManagement;

using Autodesk.AdvanceSteel.Arrangement;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteel.Connection;


using Autodesk.AdvanceSteelLink.Application.Utils;
using ParameterUtils = Autodesk.AdvanceSteelLink.Mapping.Utils.ParameterUtils;
using ADVANCEEXCHANGEMODELLib21;

namespace Autodesk.AdvanceSteelLink.Application.Objects.Features
{
    public class RevitSlottedHole: RevitHole
    {
        public double Length { get; set; }

        public RevitSlottedHole()
        {
            HoleType = eHoleType.eSLOTTED;
            Length = 1.0;
        }

        /// <summary>
        /// The same string names both the .rfa file under the template directory and the family
        /// loaded from it.
        /// </summary>
        public override string FamilyName
        {
            get { return "AS_EXT_SLOTTED_HOLE"; }
        }

        public override Autodesk.Revit.DB.Element CreateToRevit(Autodesk.Revit.UI.UIApplication app,
         Autodesk.Revit.DB.Element element)
        {
            // A null host creates nothing.
            if (element == null)
                return null;

            var doc = RevitLinkUtils.getActiveDocument(app);

            // get the element thickness
            #region GET THICKNESS

            if (element is HostObject)
            {
                var hostThickness = 0.0;

                if (element is Wall)
                {
                    hostThickness = ParameterUtils.GetParameterValue<double>((element as Wall).WallType
                                                                                             .get_Parameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM));
                }
                else if (element is Floor)
                {
                    hostThickness = ParameterUtils.GetParameterValue<double>((element as Floor).FloorType
                                                                                               .get_Parameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM));
                }

                // Depth is the host thickness plus 0.05 on each side, so a 0.5 wall gives 0.6. A
                // host that is neither Wall nor Floor gets 0.1, and non-host elements keep their
                // current Depth.
                Depth = 0.05 + hostThickness + 0.05;
            }
            #endregion

            FamilyInstance rvtSlottedHole = null;

            try
            {
                // load family symbol
                string familyPath = FamilyTemplates.GetDirectory(app) + FamilyName + ".rfa";

                FamilySymbol symbol = RevitFamily.LoadFamily(doc, familyPath, FamilyName);

                if (symbol != null)
                {
                    if (!symbol.IsActive)
                        symbol.Activate(); // activate the family symbol


                    // create the instance
                    foreach (var loc in Locations)
                    {
                        // The 0.05 shift below equals one side's margin from the Depth
                        // calculation.
                        Point3d locationPoint = loc;

                        if (CS != null)
                        {
                            locationPoint.TransformBy(CS);
                            //revit point sit in the middle of family
                            locationPoint.TransformBy(Matrix3d.GetTranslation(CS.GetZ() * 0.05));
                        }

                        // Each location is committed in its own transaction, and rvtSlottedHole
                        // keeps only the last instance created.
                        TransactionManager.StartAndCommit(doc, Autodesk.AdvanceSteelLink.Application.ResourceManager.GetString("R116"),
                            () =>
                            {
                                // The instance is oriented by the CS z axis.
                                rvtSlottedHole = doc.Create.NewFamilyInstance(locationPoint.ToXYZ(),
                                                                              symbol, CS.GetZ().ToXYZ(),
                                                                              null, StructuralType.NonStructural);
                                if (rvtSlottedHole != null)
                                {
                                    // Parameters are looked up by property name, so the family
                                    // must define Diameter, Depth and Length parameters.
                                    rvtSlottedHole.LookupParameter(this.GetPropertyName(x => x.Diameter))
                                                  .Set(this.Diameter);
                                    rvtSlottedHole.LookupParameter(this.GetPropertyName(x => x.Depth))
                                                  .Set(this.Depth);
                                    rvtSlottedHole.LookupParameter(this.GetPropertyName(x => x.Length))
                                                  .Set(this.Length);
                                    // Regenerate applies the new parameter values before the void
                                    // cut.
                                    doc.Regenerate();

                                    if (InstanceVoidCutUtils.CanBeCutWithVoid(element))
                                    {
                                        InstanceVoidCutUtils.AddInstanceVoidCut(doc, element, rvtSlottedHole);
                                    }
                                }
                                return true;
                            });
                    }
                }
            }
            catch(System.Exception)
            {
            }

            // Returns the last instance created, or null if none was created or an exception
            // stopped the loop.
            return rvtSlottedHole;
        }

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            var garronoObject = base.GetALDENORObject(model);

            if (garronoObject != null)
            {
                var garronoHole = garronoObject as GARRONOHole;
                // Length goes onto the object the base built; the object is assumed to be a
                // GARRONOHole.
                garronoHole.Length = Length.FeetToMeter();
            }

            return garronoObject;
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            // base
            base.SetFromALDENOR(garronoObject);

            // A direct cast, so a non-GARRONOHole argument throws InvalidCastException.
            var garronoHole = (GARRONOHole)garronoObject;
            Length = garronoHole.Length.MeterToFeet();

            return true;
        }

        public override void SetFromAS(Autodesk.Revit.DB.Document doc, Asc.FeatureObject fo)
        {
            // base
            base.SetFromAS(doc, fo);

            // The feature's hole must be a SlottedHole.
            var slottedHole = (fo as ConnectionHoleFeature).Hole as Autodesk.AdvanceSteel.Contours.SlottedHole;

            Length = slottedHole.SlotLength.MMToFeet();

            if (slottedHole.SlotDirection == Autodesk.AdvanceSteel.Contours.SlottedHole.eDirection.SLOT2D)
            {
                // revolve fo cs
                Point3d p;
                Autodesk.AdvanceSteel.Geometry.Vector3d x;
                Autodesk.AdvanceSteel.Geometry.Vector3d y;
                Autodesk.AdvanceSteel.Geometry.Vector3d z;

                CS.GetCoordSystem(out p, out x, out y, out z);
                // New x = old y and new y = −old x, a quarter turn about z that keeps the frame
                // right-handed. For example, x=(1,0,0) and y=(0,1,0) become x=(0,1,0) and
                // y=(−1,0,0).
                CS.SetCoordSystem(p, y, -x, z);
            }
        }

        protected override Autodesk.AdvanceSteel.Contours.Hole CreateHole()
        {
            // CreateToAS in the base class calls this for each location, so every feature gets its
            // own SlottedHole built from the current Diameter and Length.
            return new Autodesk.AdvanceSteel.Contours.SlottedHole(Diameter.FeetToMM(),
                                                                  Length.FeetToMM());
        }
    }
}
