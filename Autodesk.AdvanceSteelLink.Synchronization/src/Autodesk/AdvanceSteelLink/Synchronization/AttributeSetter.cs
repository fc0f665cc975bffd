/*
 * Pushes one changed attribute value from a steel model object onto the matching elements of the
 * active Revit document. SetValue looks up a handler by attribute name in a static map and calls
 * it with the changed object, its host object, the Revit references and the UI application. Each
 * handler checks the runtime type of the object and resolves the first reference to an element
 * (grids use all references). It then writes the value through the Revit API (types, locations,
 * parameters, rotation) or through a FabricationTransaction that opens the underlying steel filer
 * object. A handler returns true when it applied a change, and SetValue turns any exception into
 * false. Calls that change the document outside a FabricationTransaction need the caller to have
 * an open Revit transaction, as the Revit API requires.
 */
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.CADLink.Database;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Modelling;
using Autodesk.AdvanceSteelLink.Application;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Objects;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.SteelConnectionsDB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ADVANCEEXCHANGEMODELLib21;

namespace Autodesk.AdvanceSteelLink.Synchronization
{
    /// <summary>
    /// Provides methods to set back changes from Revit to Advance Steel model.
    /// </summary>
    public static class AttributeSetter
    {
        /// <summary>
        /// Compared with the Value of the referenced element's category id. The plate branches of
        /// SetThickness and SetPosition return false unless it matches, so plate edits only reach
        /// elements of this category.
        /// </summary>
        private const long SteelPlateCategoryId = -2009038L;

        /// <summary>
        /// Dispatch table from attribute name to handler. Keys use the default case-sensitive
        /// string comparer and must match exactly, spaces included, so "approval status" finds
        /// nothing. To support a new attribute, add a method with this signature and register it
        /// here. "Grid Group Details" maps to a handler that reads only the X grid lines of a grid.
        /// </summary>
        private static Dictionary<string, Func<IGREXObject,IGREXObject, IList<Reference>, UIApplication, bool>> _functionsMap =
            new Dictionary<string, Func<IGREXObject, IGREXObject, IList<Reference>, UIApplication, bool>>()
            {
                {"Thickness", SetThickness },
                {"Material",SetMaterial },
                {"Type",SetType },
                {"ReleaseStart", SetReleasesStart },
                {"ReleaseEnd", SetReleasesEnd },
                {"Position", SetPosition },
                {"Angle", SetAngle },
                {"Approval status", SetApprovalStatus },
                {"Connection parameters", SetParameters },
                {"Grid Group Details", SetGridLinesX },
                {"Assembly mark" , SetMark},
                {"Single part mark" , SetSinglePartMark},
            };

        /// <summary>
        /// Set changes from Revit to Advance Steel model
        /// </summary>
        /// <param name="attributeName">Changed attribute to be applied in Advance Steel</param>
        /// <param name="fileObject">Advance Steel object</param>
        /// <param name="hostObject">Host Advance Steel object</param>
        /// <param name="references">Revit References of changed Revit elements</param>
        /// <param name="app">Revit UI Application</param>
        public static bool SetValue(string attributeName, IGREXObject fileObject,IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            // An empty or null name, or a null object, returns false before any lookup. hostObject
            // and references are not checked here, so handlers receive them exactly as given.
            if (!string.IsNullOrEmpty(attributeName) && fileObject != null)
            {
                // Any exception from a handler is caught and discarded, so the caller sees false.
                // Changes the handler made before it threw stay in the document.
                try
                {
                    // A name with no entry in the map also ends with result still false.
                    if (_functionsMap.ContainsKey(attributeName))
                        result = _functionsMap[attributeName].Invoke(fileObject, hostObject, references, app);
                }
                catch (Exception ex)
                {
                }
            }


            return result;
        }

        /// <summary>
        /// Handles plates, slabs and walls; any other object type returns false. A plate's
        /// thickness is written directly into its steel filer object. A slab or wall has no
        /// thickness of its own here, so the element is switched to a type fetched or created from
        /// the converted object.
        /// </summary>
        public static bool SetThickness(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            Document doc = RevitLinkUtils.getActiveDocument(app);
            // Only the first reference is used; an empty list yields null here.
            var reference = references.FirstOrDefault();

                if (fileObject is IGREXPlate)
                {
                    var catId = reference.GetCateogry(doc);
                    if (catId == null)
                        return result;

                    
                    // Plates whose element has another category are left unchanged.
                    if (catId.Id.Value != SteelPlateCategoryId)
                        return result;

                    // The transaction is committed only when the filer object is found. Otherwise
                    // the using block ends without Commit being called.
                    using (var fabricationTransaction = new FabricationTransaction(doc, false, ResourceManager.GetString("R190"), true))
                    {
                        var filerObj = SteelUtils.GetFilerObject(doc, reference);
                        if (filerObj != null)
                        {
                            (filerObj as Plate).Thickness = ((IGREXPlate)fileObject).Thickness.MeterToMM();
                            // The thickness is converted with MeterToMM before it is assigned to
                            // the plate.
                            result = true;
                            fabricationTransaction.Commit();
                        }
                    }
                }
                else if (fileObject is IGREXSlab)
                {
                    var revitElement = doc.GetElement(reference);
                    // The reference must resolve to a Floor; anything else returns false.
                    if (!(revitElement is Floor floor))
                        return result;

                    // Converts the slab into its Revit-side description, which GetOrCreateSymbol
                    // uses to find or build a matching floor type.
                    var revitObject = RevitFactoryObject.GetObject(fileObject, false);
                    if (revitObject == null)
                        return result;

                    // The floor type is assigned without a transaction of its own, so this relies
                    // on the caller's open transaction.
                    var type = RevitSymbols.GetOrCreateSymbol<FloorType>(app, revitObject);
                    if (type != null)
                    {
                        floor.FloorType = type;
                        result = true;
                    }
                }
                else if (fileObject is IGREXWall)
                {
                    var revitElement = doc.GetElement(reference);
                    if (!(revitElement is Wall wall))
                        return result;

                    // Same conversion as the slab branch, producing the description used to find
                    // or create a wall type.
                    var revitObject = RevitFactoryObject.GetObject(fileObject, false);
                    if (revitObject == null)
                        return result;

                    var type = RevitSymbols.GetOrCreateSymbol<WallType>(app, revitObject);
                    if (type != null)
                    {
                        wall.WallType = type;
                        result = true;
                    }
                }

            

            return result;
        }

        /// <summary>
        /// Handles members only. The Revit material is looked up by the steel material's name. On a
        /// miss the material is registered and saved to Revit, and the lookup is repeated. How the
        /// material is written depends on the element kind.
        /// </summary>
        public static bool SetMaterial(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            if (!(fileObject is IGREXMember))
                return result;

            Document doc = RevitLinkUtils.getActiveDocument(app);
            var reference = references.FirstOrDefault();
            Element element = doc.GetElement(reference);
            IGREXMember member = fileObject as IGREXMember;
            // The material is read through TryCatch; a null result ends with false.
            var material = RevitLinkUtils.TryCatch(() => member.Material);

            if (material == null)
                return result;

            Element revitMaterial = null;
            MaterialStructure materiaStructure = RevitMaterials.GetByKey(material.Name);
            if (materiaStructure != null)
            {
                revitMaterial = materiaStructure.RevitMaterial;
            }
            else
            {
                // Cache miss: the material is added from the steel object and saved to the Revit
                // document, so the second GetByKey can find it.
                RevitMaterials.SetFromALDENOR(new List<IGREXObject>() { material});
                RevitMaterials.SaveToRevit(app);

                materiaStructure = RevitMaterials.GetByKey(material.Name);
                if (materiaStructure != null)
                {
                    revitMaterial = materiaStructure.RevitMaterial;
                }
            }

            // If the material still cannot be resolved after saving, nothing is written and false
            // is returned.
            if (revitMaterial != null)
            {
                if(element is FamilyInstance)
                {
                    // Family instances use the section material parameter first and fall back to
                    // RevitMaterials.GetMaterialParameter when it is missing.
                    var parameter = RevitLinkUtils.ParameterByName(element, FamilyInstanceParameters.SECTION_MATERIAL_PARAM);
                    if(parameter == null)
                        parameter = RevitMaterials.GetMaterialParameter(element);

                    ParameterUtils.SetParameterValue(ref parameter, revitMaterial.Id);
                    result = true;
                }
                else if(element is Wall || element is Floor)
                {
                    // Walls and floors reuse the thickness handler, which reassigns the type built
                    // from the converted object; its return value becomes the result here.
                    result = SetThickness(fileObject, hostObject, references, app);
                }
                else
                {
                    // Any other element gets the connection host material parameter set to the
                    // material id.
                    Parameter parameter = element.get_Parameter(BuiltInParameter.CONNECTION_HOST_MATERIAL);
                    ParameterUtils.SetParameterValue(ref parameter, revitMaterial.Id);
                    
                }
            }
            return result;
        }

        /// <summary>
        /// Converts the object first and returns false if that fails. A family instance always gets
        /// the new symbol. A wall or floor is changed only when the type name differs, so
        /// re-assigning the current type reports false. A connection handler is matched through the
        /// connection types data to a handler type, which is reused or created.
        /// </summary>
        public static bool SetType(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;

            RevitObject revitObject = RevitFactoryObject.GetObject(fileObject, false);
            if (revitObject == null)
                return result;


            Document doc = RevitLinkUtils.getActiveDocument(app);
            var reference = references.FirstOrDefault();
            // Only the first reference is resolved; element kinds other than the four below return
            // false.
            Element revitElement = doc.GetElement(reference);
            if (revitElement is FamilyInstance)
            {
                var symbol = RevitSymbols.GetOrCreateSymbol<FamilySymbol>(app, revitObject);
                if (symbol != null)
                {
                    (revitElement as FamilyInstance).Symbol = symbol;
                    result = true;
                }
            }
            else if (revitElement is Wall)
            {
                var type = RevitSymbols.GetOrCreateSymbol<WallType>(app, revitObject);
                if (type != null)
                {
                    var hostWall = revitElement as Wall;
                    // string.CompareTo is a culture-sensitive comparison. When it returns 0 the
                    // wall keeps its type and the branch leaves result false.
                    if (hostWall.WallType.Name.CompareTo(type.Name) != 0)
                    {
                        hostWall.WallType = type;
                        result = true;
                    }
                }
            }
            else if (revitElement is Floor)
            {
                var type = RevitSymbols.GetOrCreateSymbol<FloorType>(app, revitObject);
                if (type != null)
                {
                    var hostFloor = revitElement as Floor;
                    // Same name check as for walls: an unchanged floor type gives false.
                    if (hostFloor.FloorType.Name.CompareTo(type.Name) != 0)
                    {
                        hostFloor.FloorType = type;
                        result = true;
                    }
                }
            }
            else if (revitElement is StructuralConnectionHandler)
            {
                var csHandler = revitElement as StructuralConnectionHandler;
                // Assumes the converted object is a RevitJoint whenever the element is a
                // connection handler.
                var revitJoint = revitObject as RevitJoint;
                // If the joint's internal name already equals the handler's current connection
                // rule, the method reports success without changing anything. This comparison is
                // case-sensitive, unlike the lookup below.
                if (revitJoint.InternalName.Equals(StructuralConnectionTypesData.GetConnectionRule(csHandler, doc)))
                {
                    result = true;
                    return result;
                }
                var data = StructuralConnectionTypesData.GetItems();
                // Finds the connection data entry whose Command equals the internal name, ignoring
                // case; the first match wins.
                var item = data.Where(x => x.Value.Command.Equals(revitJoint.InternalName, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                // With no match, FirstOrDefault gives the default key/value pair, whose Value is
                // null, so the method returns false.
                if (item.Value == null)
                    return result;
                // An existing handler type with the same connection guid is reused, so repeated
                // changes do not create duplicate types.
                var type = Utilities.GetElementsFromModel<StructuralConnectionHandlerType>(app)
                    .Where(x => x.ConnectionGuid.Equals(item.Value.TypeId)).FirstOrDefault();
                if (type == null)
                {
                    // A new type is created with the entry's description as its name, which is why
                    // reuse goes by guid and not by name.
                    type = StructuralConnectionHandlerType.Create(doc,
                        item.Value.Description,
                        item.Value.TypeId, item.Value.Description);
                }
                if (type != null)
                {
                    csHandler.ChangeTypeId(type.Id);
                    result = true;
                }

            }

            return result;
        }

        /// <summary>
        /// Handles line objects only. The first referenced element is mapped to its analytical
        /// counterpart. Only beams and columns go on, so other line objects return false even
        /// though they pass the first check.
        /// </summary>
        public static bool SetReleasesStart(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            if (!(fileObject is IGREXLine))
                return result;

            Document doc = RevitLinkUtils.getActiveDocument(app);
            var reference = references.FirstOrDefault();
            var analyticalPart = doc.GetElement(reference).GetCounterPart<AnalyticalElement>(doc);
            if(fileObject is IGREXBeam || fileObject is IGREXColumn)
            {
                // The start release is read through TryCatch, and RevitReleases.ReleaseStart tells
                // SetReleasesToRevit which end to update.
                result = RevitReleases.SetReleasesToRevit(analyticalPart, RevitLinkUtils.TryCatch(() => ((IGREXLine)fileObject).ReleaseStart), RevitReleases.ReleaseStart);
            }

            return result;
        }

        /// <summary>
        /// Mirrors SetReleasesStart for the end release, using RevitReleases.ReleaseEnd as the
        /// selector.
        /// </summary>
        public static bool SetReleasesEnd(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            if (!(fileObject is IGREXLine))
                return result;

            Document doc = RevitLinkUtils.getActiveDocument(app);
            var reference = references.FirstOrDefault();
            var analyticalPart = doc.GetElement(reference).GetCounterPart<AnalyticalElement>(doc);
            if (fileObject is IGREXBeam || fileObject is IGREXColumn)
            {
                result = RevitReleases.SetReleasesToRevit(analyticalPart, RevitLinkUtils.TryCatch(()=> ((IGREXLine)fileObject).ReleaseEnd),RevitReleases.ReleaseEnd);
            }

            return result;
        }

        /// <summary>
        /// Plates get a new outer contour inside a fabrication transaction. Beams get a new
        /// location curve and their justifications re-applied. Columns get new physical end points,
        /// with a slanted-type parameter when they are not along Z. All coordinates are converted
        /// from meters to feet.
        /// </summary>
        public static bool SetPosition(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;

            Document doc = RevitLinkUtils.getActiveDocument(app);
            var reference = references.FirstOrDefault();
            
            if (fileObject is IGREXPlate)
            {
                var catId = reference.GetCateogry(doc);
                if (catId == null)
                    return result;

                if (catId.Id.Value != SteelPlateCategoryId)
                    return result;

                // The converted plate supplies the new contour; the cast to RevitSteelPlate below
                // assumes this conversion.
                var revitObj = RevitFactoryObject.GetObject(fileObject, false);
                if (revitObj == null)
                    return result;

                using (var fabricationTransaction = new FabricationTransaction(doc, false, ResourceManager.GetString("R190"), true))
                {
                    var filerObj = SteelUtils.GetFilerObject(doc, reference);
                    if (filerObj != null)
                    {
                        var plate = filerObj as Plate;
                        var steelObj = revitObj as RevitSteelPlate;
                        // SetOuterContour replaces the plate outline and reports the ids of
                        // objects it created and of those belonging to the old contour.
                        plate.SetOuterContour(steelObj.Contour, out IEnumerable<ObjectId> newIds, out IEnumerable<ObjectId> oldIds);

                        //purge objects from prev contour
                        foreach (ObjectId objectId in oldIds)
                        {
                            // Old contour objects are opened one by one and removed from the
                            // database; ids that do not open are skipped.
                            var filer = DatabaseManager.Open(objectId);
                            if (filer != null)
                                filer.DelFromDb();
                        }

                        // The driven construction is updated after the purge and before Commit.
                        plate.UpdateDrivenConstruction();
                        result = true;
                        fabricationTransaction.Commit();
                    }
                }
            }
            else if(fileObject is IGREXBeam)
            {
                var beamObj = fileObject as IGREXBeam;
                var revitStart = beamObj.CADStart.ToXYZ().MeterToFeet();
                var revitEnd = beamObj.CADEnd.ToXYZ().MeterToFeet();
                // GetMidPoint may return null, in which case null is passed on to CreateCurve.
                var revitMid = RevitLinkUtils.GetMidPoint(beamObj);
                if(revitMid != null)
                    revitMid = revitMid.MeterToFeet();

                var newElement = doc.GetElement(reference);
                // Only curve-based locations are updated. If CreateCurve returns null, the old
                // curve is kept.
                if (newElement.Location != null && newElement.Location is LocationCurve curveLoc)
                {
                    var curve = RevitLinkUtils.CreateCurve(revitStart, revitEnd, revitMid);
                    if (curve != null)
                    {
                        curveLoc.Curve = curve;
                    }
                }
                
                //change also rotation
                if (beamObj.SectionStart != null)
                {
                    // The family name is Standard when it is set and Class otherwise. For example,
                    // an empty Standard with Class "X" gives family "X".
                    var family = string.IsNullOrEmpty(beamObj.SectionStart.Standard) ? beamObj.SectionStart.Class : beamObj.SectionStart.Standard;
                    var family_Info = new FamilyInfoImpl(SyncObjectType.Beam, family, beamObj.SectionStart.Name, beamObj.SectionStart.Class, true, beamObj.SectionStart is IGREXSectionType);

                    IFamilyProfileDataProvider provider = new ALDENORBeamProfileData(beamObj, family_Info);
                    BeamUtils.SetJustifications(newElement as FamilyInstance, provider.GetProfileData());
                }
                

            }
            else if(fileObject is IGREXColumn)
            {
                var columnObj = fileObject as IGREXColumn;
                // Columns use the physical start and end points from ProfileHelper, not the CAD
                // points used for beams.
                var geomProfile = new ProfileHelper(columnObj);
                var revitStart = geomProfile.GetPhysStartPoint().ToXYZ().MeterToFeet();
                var revitEnd = geomProfile.GetPhysEndPoint().ToXYZ().MeterToFeet();

                var newElement = doc.GetElement(reference);
                if (newElement.Location != null)
                {
                    // The direction from end to start is tested against the Z axis. Start (0,0,0)
                    // with end (0,0,10) is parallel and left alone. End (1,0,10) is not, so the
                    // column is switched to the SlantedVertical style.
                    if (!revitStart.Subtract(revitEnd).IsParallelTo(XYZ.BasisZ))
                    {
                        var parameter = newElement.get_Parameter(BuiltInParameter.SLANTED_COLUMN_TYPE_PARAM);
                        ParameterUtils.SetParameterValue(ref parameter, (int)Slanted.SlantedVertical);
                    }

                    if (newElement.Location is LocationCurve curveLoc)
                    {
                        
                        // Line.CreateBound throws when the two points are too close together, so
                        // coincident endpoints leave the curve unchanged.
                        if (!revitStart.IsAlmostEqualTo(revitEnd))
                        {
                            var line = Line.CreateBound(revitStart, revitEnd);
                            if (line != null)
                            {
                                curveLoc.Curve = line;
                            }
                        }
                    }
                    else if (newElement.Location is LocationPoint pointLoc)
                    {
                        // Point-based columns take the start as their location, and their base and
                        // top levels are then set from both endpoints.
                        pointLoc.Point = revitStart;
                        ColumnUtils.SetLevels(newElement as FamilyInstance, app, revitStart, revitEnd);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Handles joints only. A connection handler with a custom type is switched to the default
        /// type for the joint's internal name. Then, inside a fabrication transaction, the joint's
        /// version and parameters are written into a new Filer, loaded into the steel connection
        /// object and updated.
        /// </summary>
        public static bool SetParameters(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            if(fileObject is IGREXJoint)
            {
                RevitObject revitObject = RevitFactoryObject.GetObject(fileObject, false);
                if (revitObject == null)
                    return result;


                Document doc = RevitLinkUtils.getActiveDocument(app);

                //we need to run all of the tasks from the queue first
                RevitLinkUtils.ExecuteAllTasks(doc);

                var reference = references.FirstOrDefault();
                // The element is resolved by element id through RevitLinkUtils.GetElement, not
                // through doc.GetElement.
                var element = RevitLinkUtils.GetElement(reference.ElementId, doc);

                if (element is StructuralConnectionHandler)
                {
                    var csHandler = element as StructuralConnectionHandler;
                    var typeId = csHandler.GetTypeId();
                    var sct = doc.GetElement(typeId) as StructuralConnectionHandlerType;
                    // Only custom handler types are replaced. Standard types are kept and only get
                    // the override flag below.
                    if (sct.IsCustom())
                    {
                        RevitJoint revitJoint = revitObject as RevitJoint;
                        var csh_type = RevitLinkUtils.GetOrCreateDefaultType(app, revitJoint.InternalName);
                        csHandler.ChangeTypeId(csh_type.Id);
                    }
                    
                    // Set for every handler, custom or not, so the instance parameters take
                    // precedence over the type's.
                    csHandler.OverrideTypeParams = true;
                }

                using (var fabricationTransaction = new FabricationTransaction(doc, false, ResourceManager.GetString("R212"), true))
                {
                    // Resolves the first reference again, this time to the steel filer object
                    // rather than the Revit element.
                    var filerObj = SteelUtils.GetFilerObject(doc, references.FirstOrDefault());
                    if (filerObj != null)
                    {
                        RevitJoint revitJoint = revitObject as RevitJoint;

                        var filer = new Filer();
                        // The version is written before all parameters; each parameter is then
                        // written as value and key in the dictionary's enumeration order.
                        filer.WriteVersion(revitJoint.Version);
                        foreach (var item in revitJoint.Parameters)
                        {
                            filer.WriteItem(item.Value, item.Key);
                        }

                        (filerObj as UserAutoConstructionObject).Load(filer);
                        (filerObj as UserAutoConstructionObject).Update();
                        // The object is loaded from the filer and updated before success is
                        // reported and the transaction committed.
                        result = true;
                        fabricationTransaction.Commit();
                    }
                }

            }

            return result;
        }


        /// <summary>
        /// Recomputes the section profile data for a beam or column and applies its angle as the
        /// element rotation. Objects without a start section, or of other types, return false.
        /// </summary>
        public static bool SetAngle(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            Document doc = RevitLinkUtils.getActiveDocument(app);
            var reference = references.FirstOrDefault();
            Element element = doc.GetElement(reference);

            if (fileObject is IGREXBeam)
            {
                IGREXBeam beamObj = fileObject as IGREXBeam;
                if (beamObj.SectionStart != null)
                {
                    // Same family naming as in SetPosition: Standard when it is set, Class
                    // otherwise.
                    var family = string.IsNullOrEmpty(beamObj.SectionStart.Standard) ? beamObj.SectionStart.Class : beamObj.SectionStart.Standard;
                    var family_Info = new FamilyInfoImpl(SyncObjectType.Beam, family, beamObj.SectionStart.Name, beamObj.SectionStart.Class, true, beamObj.SectionStart is IGREXSectionType);

                    IFamilyProfileDataProvider provider = new ALDENORBeamProfileData(beamObj, family_Info);
                    var profileData = provider.GetProfileData();
                    BeamUtils.SetRotation(element as FamilyInstance, profileData.Angle);

                    result = true;
                }
            }
            else if (fileObject is IGREXColumn)
            {
                IGREXColumn colObj = fileObject as IGREXColumn;
                if (colObj.SectionStart != null)
                {
                    var family = string.IsNullOrEmpty(colObj.SectionStart.Standard) ? colObj.SectionStart.Class : colObj.SectionStart.Standard;
                    // Same as the beam branch, but with the Column object type and the column
                    // profile data provider.
                    var family_Info = new FamilyInfoImpl(SyncObjectType.Column, family, colObj.SectionStart.Name, colObj.SectionStart.Class, true, colObj.SectionStart is IGREXSectionType);

                    IFamilyProfileDataProvider provider = new ALDENORColumnProfileData(colObj, family_Info);
                    var profileData = provider.GetProfileData();
                    ColumnUtils.SetRotation(element as FamilyInstance, profileData.Angle);

                    result = true;
                }
            }

            return result;
        }


        /// <summary>
        /// Handles joints only. The type check uses IGREXJoint while the approval status is read
        /// through the IGREXJoint2 cast. The handler is passed by reference to
        /// RevitJoint.SetApprovalStatus.
        /// </summary>
        public static bool SetApprovalStatus(IGREXObject fileObject, IGREXObject hostObject, IList<Reference> references, UIApplication app)
        {
            bool result = false;
            if (fileObject is IGREXJoint)
            {
                Document doc = RevitLinkUtils.getActiveDocument(app);
                var reference = references.FirstOrDefault();
                Element element = doc.GetElement(reference);

                var joint = fileObject as IGREXJoint2;

                var handler = element as StructuralConnectionHandler;
                RevitJoint.SetApprovalStatus(doc, ref handler, joint.ApprovalStatus);
                result = true;
            }

            return result;
        }


        /// <summary>
        /// Reconciles the Revit grids named in the references with the X grid lines of the file
        /// grid. A grid whose name matches a file line and that has a view gets its curve reset, or
        /// is recreated when that is not possible. A grid with no matching name or no view is
        /// deleted. File lines left unmatched are created as new grids. Any exception returns false
        /// and keeps the changes made so far.
        /// </summary>
        public static bool SetGridLinesX(IGREXObject fileObject, IGREXObject hostobject, IList<Reference> references, UIApplication app)
        {
            bool result = false;

            try
            {
                var list = new List<Element>();
                Document doc = RevitLinkUtils.getActiveDocument(app);

                foreach (Reference reference in references)
                {
                    var element = doc.GetElement(reference);
                    if(element != null)
                        list.Add(element);
                }

                // Structural level views serve as candidate views in which grid curves are edited.
                var views = RevitStructureLevelViews.GetStructureViewsForLevels(doc);
                
                IGREXGrid grid = fileObject as IGREXGrid;
                
                var lines = new List<IGREXGridLine>();
                for (int i = 0; i < grid.NbOfXGridLines; i++)
                {
                    lines.Add(grid.get_GridLineX(i) as IGREXGridLine);
                }
                // The file lines and the Revit grids are both ordered with OrderGridAxesList
                // before matching.
                IList<IGREXGridLine> newLines = RevitLinkUtils.OrderGridAxesList(lines);

                foreach (var element in RevitLinkUtils.OrderGridAxesList(list))
                {
                    // An element that is not a Grid gives null here.
                    var revitGrid = element as Grid;
                    var modifyGrid = false;
                    var modifyView = views.Where(x => revitGrid.CanBeVisibleInView(x)).FirstOrDefault();
                    // Matching is by exact, case-sensitive name equality; the first file line with
                    // that name is used.
                    IGREXGridLine fileLine = newLines.FirstOrDefault(gl => gl.Name == revitGrid.Name);
                    if (modifyView != null && fileLine != null)
                    {
                        // The curve is only reset in place when both ends use model extents.
                        // Otherwise the grid is recreated.
                        if (revitGrid.GetDatumExtentTypeInView(DatumEnds.End0, modifyView).Equals(DatumExtentType.Model) && revitGrid.GetDatumExtentTypeInView(DatumEnds.End1, modifyView).Equals(DatumExtentType.Model))
                        {
                            var revitStart = fileLine.Start.ToXYZ().MeterToFeet();
                            var revitEnd = fileLine.End.ToXYZ().MeterToFeet();
                            var baseLine = Line.CreateBound(revitStart, revitEnd);
                            // The line is converted to the view before it is reversed and set.
                            baseLine = RevitGrid.AldenorToRevitAxis.TryConvertToViewLine(baseLine, modifyView);
                            try
                            {
                                revitGrid.SetCurveInView(DatumExtentType.Model, modifyView, baseLine.CreateReversed());
                            }
                            catch (Exception ex)
                            {
                                // A failed curve update falls back to recreating the grid instead
                                // of aborting the loop.
                                modifyGrid = true;
                            }
                        }
                        else
                        {
                            modifyGrid = true;
                        }

                        // Matched lines are removed, so whatever is left in newLines afterwards
                        // has no Revit grid yet.
                        newLines.Remove(fileLine);
                    }
                    else
                    {
                        // Deleting leaves modifyGrid false, so a deleted grid is never recreated
                        // below.
                        doc.Delete(revitGrid.Id);
                    }

                    if (modifyGrid)
                    {
                        // fileLine is non-null here, because modifyGrid is only set inside the
                        // matched branch.
                        RevitGrid.ReCreateGridAxis(app, fileLine, hostobject, revitGrid);
                    }
                    
                }

                //add new lines
                foreach (var stdLine in newLines)
                {
                    // Both angles start at 0 for each new line and are passed by reference. views
                    // is passed by reference too, so CreateToRevit may reassign the shared view
                    // list for later lines.
                    var revitMinAngle = 0.0;
                    var revitMaxAngle = 0.0;
                    RevitGrid.AldenorToRevitAxis data = new RevitGrid.AldenorToRevitAxis(stdLine);
                    var created = RevitGrid.CreateToRevit(app, data, ref revitMinAngle, ref revitMaxAngle, ref views);
                    // Records the new grid against the file grid object in the storage table.
                    StorageTableUtils.Insert(created, fileObject);
                }

                result = true;
            }
            catch (Exception ex)
            {

            }


            return result;
        }

        /// <summary>
        /// A GARRONOJoint is checked before IGREXMember, so an object matching both goes to the
        /// joint branch. Joints pass the objects they created to RevitJoint.SetMarks. Members store
        /// their mark on the referenced element.
        /// </summary>
        public static bool SetMark(IGREXObject fileObject, IGREXObject hostobject, IList<Reference> references, UIApplication app)
        {
            Document doc = RevitLinkUtils.getActiveDocument(app);
            var reference = references.FirstOrDefault();
            if (fileObject is GARRONOJoint)
            {
                var handler = doc.GetElement(reference) as StructuralConnectionHandler;
                if (handler != null)
                {
                    var jnt = RevitFactoryObject.GetObject(fileObject, false) as RevitJoint;

                    if (jnt != null)
                    {
                        // The flag pair is true,false here and false,true in SetSinglePartMark;
                        // that is the only difference between the two joint branches.
                        RevitJoint.SetMarks(doc, ref handler, jnt.CreatedObjectsIds, true, false);
                        return true;
                    }
                }
                return false;
            }
            else if (fileObject is IGREXMember member)
            {
                // The member's Mark is added or updated on the first reference.
                SteelMarksUtils.AddOrUpdateMarkData(reference, doc, member.Mark);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same joint handling as SetMark, with the other flag pair. Columns, beams, plates, folded
        /// plates and poly beams store their own single part mark. The first matching type wins,
        /// and any other type returns false.
        /// </summary>
        public static bool SetSinglePartMark(IGREXObject fileObject, IGREXObject hostobject, IList<Reference> references, UIApplication app)
        {
            Document doc = RevitLinkUtils.getActiveDocument(app);
            var reference = references.FirstOrDefault();
            if (fileObject is GARRONOJoint)
            {
                var handler = doc.GetElement(reference) as StructuralConnectionHandler;
                if (handler != null)
                {
                    var jnt = RevitFactoryObject.GetObject(fileObject, false) as RevitJoint;

                    if (jnt != null)
                    {
                        RevitJoint.SetMarks(doc, ref handler, jnt.CreatedObjectsIds, false, true);
                        return true;
                    }
                }
                return false;
            }
            else if(fileObject is GARRONOColumn column)
            {
                // Each part type exposes SinglePartMark separately, so each needs its own branch
                // and cast.
                SteelMarksUtils.AddOrUpdateSinglePartMarkData(reference, doc, column.SinglePartMark);
                return true;
            }
            else if (fileObject is GARRONOBeam beam)
            {
                SteelMarksUtils.AddOrUpdateSinglePartMarkData(reference, doc, beam.SinglePartMark);
                return true;
            }
            else if (fileObject is GARRONOPlate plate)
            {
                SteelMarksUtils.AddOrUpdateSinglePartMarkData(reference, doc, plate.SinglePartMark);
                return true;
            }
            else if (fileObject is GARRONOFoldedPlate flplate)
            {
                SteelMarksUtils.AddOrUpdateSinglePartMarkData(reference, doc, flplate.SinglePartMark);
                return true;
            }
            else if (fileObject is GARRONOPolyBeam polyBeam)
            {
                SteelMarksUtils.AddOrUpdateSinglePartMarkData(reference, doc, polyBeam.SinglePartMark);
                return true;
            }

            return false;
        }
    }
}
