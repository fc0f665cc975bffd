/*
 * Carries a structural column both ways between Revit and the exchange model. SetFromRevit reads
 * the column either from an Advance Steel beam in its fabrication data (ExportBeamWithFabrication)
 * or from a plain family instance. SetFromALDENOR reads it from a GARRONOColumn. Each of these
 * fills the section names, the releases and _provider, and loads features through _featManager.
 * GetALDENORObject and CreateToRevit then read these shared values to build a GARRONOColumn or a
 * Revit family instance. _provider stays null until a Set method has filled it, so one of them has
 * to run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Application.Objects.Features;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.SteelConnectionsDB;
using ExtensionMethods = Autodesk.AdvanceSteelLink.Mapping.Utils.ExtensionMethods;
using RevitFamilyInstance = Autodesk.Revit.DB.FamilyInstance;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    class RevitColumn : RevitObject
    {
        /// <summary>
        /// The manager works on whatever column the adapter set just before each save or load
        /// wraps.
        /// </summary>
        private readonly FeaturesManager<GARRONOColumn> _featManager;
        /// <summary>
        /// Supplies profile geometry in feet: the start and end points, the normal, mirroring,
        /// extensions and the start coordinate system.
        /// </summary>
        private IFamilyProfileDataProvider _provider;

        public RevitColumn()
        {
            _featManager = new FeaturesManager<GARRONOColumn>();
            _provider = null;
            Section = null;
            IsConcrete = false;
            ReleaseStart = new GARRONOGeometryTorsorClass();
            ReleaseEnd = new GARRONOGeometryTorsorClass();
        }

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            GARRONOColumn part = new GARRONOColumnClass();
            SetInfo(part);

            // The section is found by Standard and Name. When none is found, the part goes on
            // without a section.
            var sec = RevitSections.GetSectionFromGTCnames(Standard, Name, SyncType);
            if (sec != null && sec.Section != null)
            {
                part.SectionStart = sec.Section;
                part.SectionEnd = sec.Section;
            }
             
            var level = RevitLevels.GetLevelByName(LevelId);
            // When LevelId matches no known level, a fallback name from the resources takes the
            // level's place.
            var lvlName= level != null ? level.ALDENORLevel.Name : ResourceManager.GetString("R210");
            part.Folder = ResourceManager.GetString("R137") + @"/" + lvlName + @"/" + model.ProjectName;

            FamilyProfileData profileData = _provider.GetProfileData();
            // Without profile data the part is returned without geometry or features, and it is
            // not added to the model.
            if (profileData == null)
            {
                return part;
            }

            part.Normal = profileData.Normal.ToGeometryVector();
            part.IsMirrored = Convert.ToInt32(profileData.IsMirrored);
            // Extensions are stored in feet and written as cutbacks in meters.
            part.CutBackStart = profileData.StartExtension.FeetToMeter();
            part.CutBackEnd = profileData.EndExtension.FeetToMeter();
            part.CADStart = profileData.StartPoint.FeetToMeter().ToGeometryPoint();
            part.CADEnd = profileData.EndPoint.FeetToMeter().ToGeometryPoint();
            part.CADBulge = new GARRONOGeometryVectorClass();
            part.ReleaseStart = ReleaseStart;
            part.ReleaseEnd = ReleaseEnd;
            part.ReferenceAxis = (eReferenceAxis)profileData.ReferenceAxis;

            // The adapter must wrap this part before the save so that its features attach to it,
            // and this happens before the part is added to the model.
            _featManager.SetAdapter(new ColumnAdapter(part));
            _featManager.SaveToALDENOR(model);

            model.AddObject(part);

            return part;
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            base.SetFromALDENOR(garronoObject);
            var column = (GARRONOColumn) garronoObject;
            // A column without a start section can't be mapped, so the read stops here and returns
            // false.
            if (column.SectionStart == null)
            {
                return false;
            }

            Section = column.SectionStart;
            Name = Section.Name;
            // An empty Standard is replaced by the section's Class.
            Standard = (string.IsNullOrEmpty(Section.Standard)) ? Section.Class : Section.Standard;

            if (Section.Family == eSectionFamily.eGARRONOSection)
            {
                // A generic section that lacks a name or a standard gets a name from the resources
                // and takes the column's own name as its standard. Characters that are invalid in
                // file names or paths are removed from it, so "HEA?200" becomes "HEA200".
                if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Standard))
                {
                    Name = ResourceManager.GetString("R213");
                    Standard = column.Name;

                    var invalids = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars());
                    var r = new Regex($"[{Regex.Escape(invalids)}]");
                    Standard = r.Replace(Standard, ""); //remove invalid characters as '?';
                }
            }
            if (Section is IGREXSectionType type)
            {
                // Enum.GetName gives null for a value with no name, and Class is then null.
                // TrimStart removes every leading 'e', not just one.
                var cl = Enum.GetName(typeof(eProfType), type.Type);
                if (!string.IsNullOrEmpty(cl))
                {
                    cl = cl.TrimStart('e');
                }
                Class = cl;
            }
            else
            {
                Class = Section.Class;
            }

            
            // The releases and the material are read through RevitLinkUtils.TryCatch around the
            // property access.
            ReleaseStart = RevitLinkUtils.TryCatch(() => column.ReleaseStart);
            ReleaseEnd = RevitLinkUtils.TryCatch(() => column.ReleaseEnd);

            // get_HasParameter returns an int, and any nonzero value counts as present. The meter
            // values are stored in feet.
            if (Section.get_HasParameter("WebWidth") != 0)
            {
                Width = Section.get_DoubleParameter("WebWidth").MeterToFeet();
            }
            if (Section.get_HasParameter("WebHeight") != 0)
            {
                Height = Section.get_DoubleParameter("WebHeight").MeterToFeet();
            }
            GARRONOMaterial mat = RevitLinkUtils.TryCatch(() => column.Material);
            // Only a material that is present and of concrete type marks the column as concrete.
            IsConcrete = mat != null && mat.MaterialType == eMaterialType.eConcrete;

            FamilyInfoImpl info = new FamilyInfoImpl(SyncType, Standard, Name, Class,
                true, Section is IGREXSectionType);
            _provider = new ALDENORColumnProfileData(column, info);

            // Features are read only after _provider is set, from an adapter that wraps the
            // incoming column.
            _featManager.SetAdapter(new ColumnAdapter(column));
            _featManager.SetFromALDENOR();

            return true;
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            bool exportFinished = base.SetFromRevit(doc, reference);
            Element el = doc.GetElement(reference);
            // The base result is overwritten, so the return value tells only whether one of the
            // two export paths succeeded.
            exportFinished = ExportBeamWithFabrication(doc, reference);
            // The family instance path runs only when the fabrication path exported nothing.
            if (!exportFinished && el != null && el is RevitFamilyInstance)
            {
                RevitFamilyInstance familyInstance = el as RevitFamilyInstance;
                IsConcrete = familyInstance.IsConcreteColumn();
                SectionStructure section = RevitSections.ExportSection(familyInstance, SyncType, IsConcrete);
                if (section == null || section.Section == null)
                {
                    exportFinished = false;
                }
                else
                {
                    Section = section.Section;
                    Name = Section.Name;
                    Class = Section.Class;
                    Standard = Section.Standard;

                    AnalyticalElement anEl = familyInstance.GetCounterPart<AnalyticalElement>(doc);
                    // The releases come from the analytical counterpart of the instance, not from
                    // the physical element.
                    ReleaseStart = anEl.GetTorsor(RevitReleases.ReleaseStart);
                    ReleaseEnd = anEl.GetTorsor(RevitReleases.ReleaseEnd);
                    
                    _provider = new RevitColumnProfileData(el, doc, section.ProfileInfo,
                        Settings.AllowFamilyMapping, Settings.IgnoreBeamCutbacksOnExport);
                    // Steel features are placed relative to the profile's coordinate system at the
                    // start, through its inverse. Concrete ones use the identity, so they stay in
                    // model coordinates.
                    AdvanceSteel.Geometry.Matrix3d mtInv = _provider.GetMatPhysCSStart().GetInverse();
                    _featManager.SetFromRevit(doc, reference, IsConcrete? AdvanceSteel.Geometry.Matrix3d.kIdentity: mtInv, IsConcrete);
                    exportFinished = true;
                }
            }
            return exportFinished;
        }

        public override SyncObjectType SyncType
        {
            get
            {
                return SyncObjectType.Column;
            }
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            Document doc = app.getActiveDocument();
            FamilyProfileData profileData = _provider.GetProfileData();
            // Without profile data no instance is made and null is returned.
            if (profileData == null)
            {
                return null;
            }
            Level level = null;
            // A level named by LevelId is preferred. Otherwise a Revit level is found from the
            // start point's height.
            var levelStruct = RevitLevels.GetLevelByName(LevelId);
            if (levelStruct != null)
                level = levelStruct.RevitLevel as Level;
            else 
                level = RevitLevels.GetRevitLevel(app, profileData.StartPoint.Z, 0d);

            FamilySymbol fs = RevitSymbols.GetOrCreateSymbol<FamilySymbol>(app, this);
            if (fs == null)
            {
                return null;
            }
            // An inactive symbol is activated first, because Revit will not place an instance of
            // it otherwise.
            if (!fs.IsActive)
            {
                fs.Activate();
            }
            FamilyInstance steelColumn = doc.Create.NewFamilyInstance(profileData.StartPoint,
                fs, level, StructuralType.Column);
            if (steelColumn == null)
            {
                return null;
            }

            if (profileData.IsMirrored)
            {
                // The plane's normal is (start − end) × profile normal, so the plane holds the
                // axis. For start (0,0,10), end (0,0,0) and normal (1,0,0), the plane normal is
                // (0,10,0), so the plane is the XZ plane through the start, and the mirror flips
                // Y.
                Plane plane = Plane.CreateByNormalAndOrigin((profileData.StartPoint.Subtract(profileData.EndPoint)).
                    CrossProduct(profileData.Normal), profileData.StartPoint);
                ElementTransformUtils.MirrorElements(doc, new List<ElementId>() {steelColumn.Id}, plane, false);
            }
            Parameter param = steelColumn.get_Parameter((BuiltInParameter)(-1150171));
            ParameterUtils.SetParameterValue(ref param, 2);

            LocationCurve locationCurve = (LocationCurve)steelColumn.Location;

            // Line.CreateBound can't make a line from two almost equal points, so in that case the
            // location keeps the line it was created with.
            if (!(profileData.StartPoint.IsAlmostEqualTo(profileData.EndPoint)))
            {
                Line locationCurveLine = Line.CreateBound(profileData.StartPoint, profileData.EndPoint);
                if (locationCurveLine != null)
                {
                    locationCurve.Curve = locationCurveLine;
                }
            }
            steelColumn.SetReleases(ReleaseStart, ReleaseEnd);
            steelColumn.SetOptions(app, profileData);

            SetMaterial(steelColumn);
            doc.Regenerate();
            SteelUtils.AddFabricationInformationForUnfoldedProfile(steelColumn, doc, Section, profileData);

            bool feat = false;
            // && binds before ||, so the transaction runs when a real coating is given (not empty
            // and not "-") or when there are features.
            if (!string.IsNullOrEmpty(Coating) && !Coating.Equals("-") || _featManager.HasFeatures)
            {
                using(FabricationTransaction t = new FabricationTransaction(doc, false, ResourceManager.GetString("R208"),
                      true))
                {
                      // The coating, phase, note and joint id go onto the Advance Steel beam, and
                      // the transaction is committed only when that beam exists.
                      var beam = doc.AddFabricationInformationForRevitElements(new List<Reference>{new Reference(steelColumn) }).FirstOrDefault()
                          as AdvanceSteel.Modelling.Beam;
                      if (beam != null)
                      {
                          feat = true;
                          beam.Coating = Coating;
                          beam.Assembly = Phase;
                          beam.Note = PostIt;
                          beam.Role = JointTransferID;
                          t.Commit();
                      }
                }
            }
            _featManager.CreateToRevit(doc, new Reference(steelColumn));

            // Extensions are set on the Revit instance only when no Advance Steel beam took the
            // data above.
            if (!feat)
            {
                steelColumn.SetExtensions(profileData);
            }
            return steelColumn;
        }
        public IGREXSection Section { get; private set; }

        public string Name { get; set; }
        public string Class { get; set; }
        public string Standard { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool IsConcrete { get; set; }
        public GARRONOGeometryTorsor ReleaseStart { get; set; }
        public GARRONOGeometryTorsor ReleaseEnd { get; set; }

        /// <summary>
        /// Returns true only when the reference is a subelement or the element has fabrication
        /// data, its filer object is an Advance Steel beam, and that beam's section exports. In
        /// that case it sets the section names, _provider and the features from the beam.
        /// </summary>
        private bool ExportBeamWithFabrication(Document doc, Reference reference)
        {
            bool exportWithFabrication = false;
            Element el = doc.GetElement(reference);
            if (reference.IsSubelement() || el!= null && el.HasFabrication())
            {
                using (FabricationTransaction t = new FabricationTransaction(doc, true, ResourceManager.GetString("R186")))
                {
                    AdvanceSteel.CADAccess.FilerObject obj = doc.GetFilerObject(reference);
                    if (obj != null && obj is AdvanceSteel.Modelling.Beam)
                    {
                        // A beam read from fabrication data is always treated as steel.
                        IsConcrete = false;
                        AdvanceSteel.Modelling.Beam part = obj as AdvanceSteel.Modelling.Beam;
                        SectionStructure section = RevitSections.ExportSection(part, SyncType);
                        if (section == null || section.Section == null)
                        {
                            exportWithFabrication = false;
                        }
                        else
                        {
                            Section = section.Section;
                            Name = Section.Name;
                            Class = Section.Class;
                            Standard = Section.Standard;

                            _provider = new ASBeamProfileData(part);
                            _featManager.SetFromAS(doc, part);
                            exportWithFabrication = true;
                        }
                    }
                }
            }
            return exportWithFabrication;
        }
    }
}
