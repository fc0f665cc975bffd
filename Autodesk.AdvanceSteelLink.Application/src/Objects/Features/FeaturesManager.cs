/*
 * Collects Revit-side feature objects (cut-outs, cutting planes, copes and holes) for one element
 * and moves them between Revit, Advance Steel and the GARRONOModel side. Features enter the shared
 * _features list through SetFromALDENOR, SetFromAS, SetFromRevit or Append, and are written out by
 * SaveToALDENOR or CreateToRevit. The two ALDENOR methods work through the adapter given to
 * SetAdapter and throw if none is set; the other methods do not use it. When Advance Steel
 * features are created, each new object's unique id is paired with the Revit feature Id in
 * _guidMap, and CreateToRevit stores those pairs afterwards in a second transaction.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.UI;
using Autodesk.SteelConnectionsDB;
using System;
using System.Collections.Generic;
using static Autodesk.AdvanceSteelLink.Application.Objects.Features.RevitFeatureBase;

namespace Autodesk.AdvanceSteelLink.Application.Objects.Features
{
    #region Features Manager
    public class FeaturesManager<T> where T : class
    {
        /// <summary>
        /// Features in the order they were added. Every load method appends to this list and never
        /// clears it, so calling two loaders on one manager accumulates both sets.
        /// </summary>
        List<RevitFeatureBase> _features;
        /// <summary>
        /// Bridge to the wrapped model object. It stays null until SetAdapter is called, and both
        /// ALDENOR methods check it first.
        /// </summary>
        FeatureAdapter<T> _adapter;
        /// <summary>
        /// Maps the unique id of each Advance Steel feature created by AddBeamFeature or
        /// AddPlateFeature to the Id of the Revit feature it came from. AddPair keeps only the
        /// first id for a repeated guid.
        /// </summary>
        Dictionary<Guid, int> _guidMap;

        #region Constructors

        public FeaturesManager()
        {
            _features = new List<RevitFeatureBase>();
            _guidMap = new Dictionary<Guid, int>();
        }
        #endregion

        #region Setters

        /// <summary>
        /// Must run before SaveToALDENOR or SetFromALDENOR. Replacing the adapter later does not
        /// change features already collected.
        /// </summary>
        public void SetAdapter(FeatureAdapter<T> adapter)
        {
            _adapter = adapter;
        }

        #endregion

        #region General methods
        /// <summary>
        /// Converts each feature into a model object and attaches it to the adapter's item.
        /// Features whose GetALDENORObject returns null are skipped entirely: no id is stored,
        /// nothing is attached and nothing is added to the model.
        /// </summary>
        public void SaveToALDENOR(GARRONOModel model)
        {
            if (_adapter == null)
            {
                throw new ArgumentNullException(nameof(_adapter), "The adapter is null, please call SetAdapter() method before call this!");
            }

            foreach (var f in _features)
            {
                // Get ALDENOR object and save the guid association
                IGREXObject obj = f.GetALDENORObject(model);
                if (obj != null)
                {
                    // Records which model object this Revit reference became, before the object is
                    // attached or added to the model.
                    StorageTableUtils.SetALDENORId(f.Reference, obj, model);

                    // Check type feature and
                    switch (f.FeatType)
                    {
                        case FeatureType.CutOut:
                        case FeatureType.Cope:
                            // The as-cast yields null if the object is not an IGREXCutOut, and the
                            // adapter's AddCutOut then drops it.
                            _adapter.AddCutOut(obj as IGREXCutOut);
                            break;
                        case FeatureType.CuttingPlane:
                            // A cutting plane is attached as a cut-out and also sets a cutback.
                            // Its distance in feet is converted to meters and applied to the start
                            // or end depending on IsOnStart. Plate and wall adapters ignore the
                            // cutback part.
                            _adapter.AddCutOut(obj as IGREXCutOut);
                            var plane = f as RevitCuttingPlane;
                            if (plane.IsOnStart)
                                _adapter.CutBackStart = plane.Distance.FeetToMeter();
                            else
                                _adapter.CutBackEnd = plane.Distance.FeetToMeter();
                            break;
                        case FeatureType.Hole:
                            _adapter.AddHole(obj as GARRONOHole);
                            break;
                        default:
                            break;
                    }

                    // Every non-null object is added to the model, including ones whose type
                    // matched no case above.
                    model.AddObject(obj);
                }

            }
        }

        /// <summary>
        /// A null feature is ignored rather than added.
        /// </summary>
        public void Append(RevitFeatureBase feature)
        {
            if (feature != null)
            {
                _features.Add(feature);
            }
        }

        /// <summary>
        /// Rebuilds features from the adapter's item: cut-outs first, then holes, each given an
        /// owner system converted from meters to feet.
        /// </summary>
        public void SetFromALDENOR()
        {
            if (_adapter == null)
            {
                throw new ArgumentNullException(nameof(_adapter), "The adapter is null, please call SetAdapter() method before call this!");
            }

            Matrix3d ownerCS = _adapter.GetCS().MeterToFeet();
            for (int i = 0; i < _adapter.FeaturesCount; ++i)
            {
                var cutOut = _adapter.GetCutOut(i);
                if (cutOut != null)
                {
                    RevitFeatureBase feat = null;

                    // Maps cut-out classes to Revit features: a contour becomes RevitCutOut, a
                    // cutting plane RevitCuttingPlane and a cope RevitCope. Any other cut-out type
                    // is skipped.
                    if (cutOut is GARRONOContour)
                    {
                        feat = new RevitCutOut();
                    }
                    else if (cutOut is GARRONOCuttingPlane)
                    {
                        feat = new RevitCuttingPlane();
                    }
                    else if (cutOut is GARRONOCope)
                    {
                        feat = new RevitCope();
                    }

                    if (feat != null)
                    {
                        // OwnerCS is assigned before SetFromALDENOR so the feature can use it
                        // while reading. Only cut-outs get CalculateAdditionalParameters with the
                        // adapter; holes do not.
                        feat.OwnerCS = ownerCS;
                        feat.SetFromALDENOR(cutOut);
                        feat.CalculateAdditionalParameters(_adapter);
                        _features.Add(feat);
                    }
                }
            }

            // Holes use GetOwnerCSHole, which for a wall differs from the identity used for
            // cut-outs above.
            Matrix3d ownerHole = _adapter.GetOwnerCSHole().MeterToFeet();
            for (int i = 0; i < _adapter.HolesCount; ++i)
            {
                var garronoHole = _adapter.GetHole(i);
                if (garronoHole != null)
                {
                    RevitFeatureBase feat = null;
                    switch (garronoHole.Type)
                    {
                        case eHoleType.kHoleRound:
                            feat = new RevitRoundHole();
                            break;
                        case eHoleType.kHoleSlot:
                            feat = new RevitSlottedHole();
                            break;
                        // Extended holes and any unlisted hole type both become RevitExtendedHole,
                        // so every non-null hole produces a feature.
                        case eHoleType.kHoleExtended:
                        default:
                            feat = new RevitExtendedHole();
                            break;
                    }

                    if (feat != null)
                    {
                        feat.OwnerCS = ownerHole;
                        feat.SetFromALDENOR(garronoHole);
                        _features.Add(feat);
                    }
                }
            }
        }

        /// <summary>
        /// Create Cutouts and Holes to the referenced element. Steel elements get Advance Steel features,
        /// other elements get Revit cutouts and holes.
        /// </summary>
        /// <param name="doc">Revit document</param>
        /// <param name="reference">Reference of the element holding data</param>
        public void CreateToRevit(Document doc, Reference reference)
        {
            // Nothing is done for a null document, a null reference or an empty feature list.
            if (doc == null || reference == null || _features.Count == 0)
            {
                return;
            }

            bool isSteelElement = false;
            using (var trans = new FabricationTransaction(doc, false, ResourceManager.GetString("R208"), true))
            {
                // If the reference resolves to an Advance Steel object, the element is handled as
                // steel even when it is neither a Beam nor a Plate. In that case no features are
                // added but the transaction still commits and the Revit path below is skipped.
                FilerObject obj = SteelUtils.GetFilerObject(doc, reference);
                if (obj != null)
                {
                    isSteelElement = true;
                    if (obj is Beam)
                    {
                        var beam = obj as Beam;
                        foreach (var feat in _features)
                        {
                            AddBeamFeature(beam, feat);
                        }
                    }
                    else if (obj is Plate)
                    {
                        var plate = obj as Plate;
                        foreach (var feat in _features)
                        {
                            AddPlateFeature(plate, feat);
                        }
                    }

                    // Commit happens only inside this branch, so when no filer object is found the
                    // transaction is left uncommitted.
                    trans.Commit();
                }
            }

            if (isSteelElement)
            {
                // Save the association between created features and their ids
                using (new FabricationTransaction(doc, true, ResourceManager.GetString("R215"), true))
                {
                    // Runs after the first transaction so the new feature objects exist and can be
                    // found by guid. Guids that no longer resolve to a reference are skipped.
                    foreach (var pair in _guidMap)
                    {
                        Reference featRef = SteelElementProperties.GetReference(doc, pair.Key);
                        if (featRef != null)
                            StorageTableUtils.Insert(featRef, pair.Value);
                    }
                }
            }

            if (!isSteelElement)
            {
                // Non-steel path: only CutOut and Hole features create Revit elements. Cutting
                // planes and copes are ignored here.
                var app = new UIApplication(doc.Application);
                Element element = doc.GetElement(reference);

                // Insert new
                foreach (var c in _features)
                {
                    switch (c.FeatType)
                    {
                        case FeatureType.CutOut:
                            {
                                Element cutElement = (c as RevitCutOut).CreateToRevit(app, element);

                                // The new element's reference is stored with the feature Id so it
                                // can be matched later. A null result from creation stores
                                // nothing.
                                if (cutElement != null)
                                    StorageTableUtils.Insert(new Reference(cutElement), c.Id);

                                break;
                            }
                        case FeatureType.Hole:
                            {
                                Element holeElement = (c as RevitHole).CreateToRevit(app, element);

                                if (holeElement != null)
                                    StorageTableUtils.Insert(new Reference(holeElement), c.Id);

                                break;
                            }
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Read Cutouts and Holes from an Advance Steel element.
        /// </summary>
        /// <param name="doc">Revit document</param>
        /// <param name="atomicElement">The Advance Steel element holding the features</param>
        public void SetFromAS(Document doc, AtomicElement atomicElement)
        {
            // Reads features from an Advance Steel element. A null element leaves the list
            // unchanged.
            if (atomicElement == null)
            {
                return;
            }

            // Ids of the element's features, opened one by one. Ids that cannot be opened are
            // skipped.
            var featureIds = atomicElement.GetFeatures(true);
            foreach (ObjectId featureId in featureIds)
            {
                FilerObject f = DatabaseManager.Open(featureId);
                if (f != null)
                {
                    RevitFeatureBase feat = null;
                    switch (f.Type())
                    {
                        // Cuts and bolt notches both become RevitCutOut; beam shortenings become
                        // cutting planes; the three notch and cope kinds become RevitCope.
                        case FilerObject.eObjectType.kCut:
                        case FilerObject.eObjectType.kBoltNotch:
                            feat = new RevitCutOut();
                            break;
                        case FilerObject.eObjectType.kBeamShortening:
                            feat = new RevitCuttingPlane();
                            break;
                        case FilerObject.eObjectType.kBeamNotch:
                        case FilerObject.eObjectType.kEndCope:
                        case FilerObject.eObjectType.kBeamNotchEx:
                            feat = new RevitCope();
                            break;
                        case FilerObject.eObjectType.kBoltHoleFeature:
                        case FilerObject.eObjectType.kNewFeature:
                            {
                                // Hole features are read only when they have no independent
                                // driver. Driven ones are skipped, and the empty feature type is
                                // chosen from the hole's own type.
                                if (SteelUtils.GetIndependentDriver(f) == null)
                                {
                                    var c = f as Autodesk.AdvanceSteel.Connection.ConnectionHoleFeature;
                                    feat = RevitHole.CreateEmpty(c.Hole.Type);
                                }
                            }
                            break;
                        default:
                            break;
                    }

                    if (feat != null)
                    {
                        // The feature fills itself from the Advance Steel object before it is
                        // stored. Types not listed above leave feat null and are dropped.
                        feat.SetFromAS(doc, f as FeatureObject);
                        _features.Add(feat);
                    }
                }
            }
        }

        /// <summary>
        /// Loads features from a Revit reference. ownerCS and bIsConcrete are used only on the
        /// non-steel path.
        /// </summary>
        public void SetFromRevit(Document doc, Reference reference, Matrix3d ownerCS, bool bIsConcrete)
        {
            if (doc == null || reference == null)
            {
                return;
            }

            Element refElement = doc.GetElement(reference);

            // Steel element is constructed
            if (ExtensionMethods.IsSubelement(reference) || (refElement != null && refElement.HasFabrication()))
            {
                using (var trans = new Autodesk.SteelConnectionsDB.FabricationTransaction(doc, true, ResourceManager.GetString("R186")))
                {
                    FilerObject obj = SteelUtils.GetFilerObject(doc, reference);

                    if (obj != null && obj is Beam)
                    {
                        SetFromAS(doc, obj as Beam);
                    }
                }
            }

            else
            {
                // Set Cutouts
                foreach (var cutout in ElementFeaturesHelper.GetCutOuts(refElement, doc))
                {
                    // Each cut-out from the helper gets the caller's owner system before it is
                    // stored.
                    cutout.OwnerCS = ownerCS;
                    _features.Add(cutout);
                }

                // Set Cuts - For Concrete beams the same cuts exists already from the main driver.
                // This is exported alise from Cope.
                if (!Settings.IgnoreBeamCutbacksOnExport && !bIsConcrete && refElement is FamilyInstance)
                {
                    // Each cutting plane taken from the family instance gets the same owner
                    // system.
                    foreach (var plane in RevitGeometryUtils.GetCuttingPlanesFromFamilyInstance(refElement as FamilyInstance, doc))
                    {
                        plane.OwnerCS = ownerCS;
                        _features.Add(plane);
                    }
                }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// True once any loader or Append has stored at least one feature.
        /// </summary>
        public bool HasFeatures { get { return _features.Count != 0; } }
        #endregion

        #region Private methods

        /// <summary>
        /// Creates the Advance Steel counterpart of one feature on a beam, converting lengths from
        /// feet to millimetres. Cut-outs, cutting planes and copes are recorded in _guidMap. Holes
        /// are passed to RevitHole.CreateToAS and no pair is recorded here.
        /// </summary>
        private void AddBeamFeature(Beam beam, RevitFeatureBase feat)
        {
            switch (feat.FeatType)
            {
                case FeatureType.CutOut:
                    var cut = feat as RevitCutOut;
                    var poly = cut.Contour.FeetToMM();

                    double start = poly.GravityCenter.DistanceTo(beam.GetPointAtStart());
                    double end = poly.GravityCenter.DistanceTo(beam.GetPointAtEnd());
                    // The notch is tied to the beam end nearer the contour's gravity centre. For
                    // example, 200 mm from the start and 1800 mm from the end picks kStart; equal
                    // distances pick kEnd because the test is strict.
                    var bmc = new BeamMultiContourNotch(beam, start < end ? Beam.eEnd.kStart : Beam.eEnd.kEnd, poly, poly.Normal, poly.Normal.GetPerpVector());
                    // The feature is added to the beam before clips, gap and role are set on it,
                    // and before its unique id is read.
                    beam.AddFeature(bmc);
                    if (cut.HasZClip1)
                        bmc.AddUpperClip(cut.ZClip1Distance.FeetToMM());
                    if (cut.HasZClip2)
                        bmc.AddLowerClip(cut.ZClip2Distance.FeetToMM());
                    bmc.Gap = 0;
                    bmc.Role = cut.JointTransferID;
                    AddPair(bmc.GetUniqueId(), feat.Id);
                    break;
                case FeatureType.CuttingPlane:
                    var plane = feat as RevitCuttingPlane;
                    var shortening = new BeamShortening();
                    beam.AddFeature(shortening);
                    shortening.Role = plane.JointTransferID;
                    // The shortening is placed by the plane origin converted to millimetres and by
                    // the unchanged normal.
                    shortening.Set(plane.Origin.FeetToMM(), plane.Normal);
                    AddPair(shortening.GetUniqueId(), feat.Id);
                    break;
                case FeatureType.Cope:
                    var cope = feat as RevitCope;
                    var bn = new BeamNotchEx();
                    beam.AddFeature(bn);
                    bn.CS = cope.CS.FeetToMM();
                    bn.Role = cope.JointTransferID;
                    double rad = cope.Radius.FeetToMM();
                    // The sign of the radius selects the corner type. For example, 0.05 ft gives
                    // kRadius 15.24 mm, -0.05 ft gives kReverseRadius 15.24 mm, and 0 gives no
                    // corner.
                    if (rad > 0)
                        bn.SetCorner(BeamNotch.eBeamNotchCornerType.kRadius, rad);
                    else if (rad < 0)
                        bn.SetCorner(BeamNotch.eBeamNotchCornerType.kReverseRadius, -rad);
                    else
                        bn.SetCorner(BeamNotch.eBeamNotchCornerType.kNothing, 0);
                    AddPair(bn.GetUniqueId(), feat.Id);
                    break;
                case FeatureType.Hole:
                    var rh = feat as RevitHole;
                    rh.CreateToAS(beam);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Plate version of AddBeamFeature: only cut-outs and holes are handled, and cutting planes
        /// and copes are ignored.
        /// </summary>
        private void AddPlateFeature(Plate plate, RevitFeatureBase feat)
        {
            switch (feat.FeatType)
            {
                case FeatureType.CutOut:
                    var cut = feat as RevitCutOut;
                    var poly = cut.Contour.FeetToMM();
                    // Unlike the beam case, no end is chosen; the contour notch is created with 0
                    // in that position and the contour's normal and its perpendicular.
                    var pcn = new PlateContourNotch(plate, 0, poly, poly.Normal, poly.Normal.GetPerpVector());
                    plate.AddFeature(pcn);
                    if (cut.HasZClip1)
                        pcn.AddUpperClip(cut.ZClip1Distance.FeetToMM());
                    if (cut.HasZClip2)
                        pcn.AddLowerClip(cut.ZClip2Distance.FeetToMM());
                    pcn.Gap = 0;
                    pcn.Role = cut.JointTransferID;
                    AddPair(pcn.GetUniqueId(), feat.Id);
                    break;
                case FeatureType.Hole:
                    var rh = feat as RevitHole;
                    rh.CreateToAS(plate);
                    break;
                default:
                    break;
            }
        }



        /// <summary>
        /// Adds the pair only when the guid is new, so a repeated guid keeps the first feature Id.
        /// </summary>
        private void AddPair(Guid guid, int id)
        {
            if (!_guidMap.ContainsKey(guid))
            {
                _guidMap.Add(guid, id);
            }
        }
        #endregion
    }
    #endregion
}
