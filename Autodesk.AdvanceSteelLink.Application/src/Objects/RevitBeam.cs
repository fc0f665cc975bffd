/*
 * Converts one structural beam between a Revit family instance, an Advance Steel beam attached
 * through fabrication data, and a GARRONO beam in an ALDENOR model. The SetFrom methods fill the
 * shared state: the section, the name, class and standard strings, the end releases and the
 * concrete flag. They also pick a profile data provider. GetALDENORObject and CreateToRevit read
 * all geometry from that provider, so one SetFrom method must succeed before either is called. A
 * features manager carries the beam's features in each direction, and lengths are converted
 * between Revit feet and meters at each crossing.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteelLink.Application.Objects;
using Autodesk.AdvanceSteelLink.Application.Objects.Features;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.SteelConnectionsDB;
using System.Linq;
using System.Text.RegularExpressions;
using System;
using Modelling = Autodesk.AdvanceSteel.Modelling;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public class RevitBeam : RevitObject
    {
        public string Name { get; set; } = string.Empty;
        public string Class { get; set; } = string.Empty;
        public string Standard { get; set; } = string.Empty;
        public double Width { get; set; }
        public double Height { get; set; }
        public bool IsConcrete { get; set; }
        /// <summary>
        /// Stays null until a SetFrom method finds a section; CreateToRevit passes it on when it
        /// adds fabrication data for unfolded profiles.
        /// </summary>
        public IGREXSection Section { get; private set; }
        public GARRONOGeometryTorsor ReleaseStart { get; set; }
        public GARRONOGeometryTorsor ReleaseEnd { get; set; }

        /// <summary>
        /// Its adapter is replaced on every conversion, so it always works on the beam object of
        /// the latest call.
        /// </summary>
        private FeaturesManager<GARRONOBeam> _featManager;
        /// <summary>
        /// Only the SetFrom methods assign this, each choosing the provider that fits its source;
        /// the Revit-facing methods call GetProfileData on it without a null check.
        /// </summary>
        private IFamilyProfileDataProvider _provider;

        public RevitBeam() : base()
        {
            _featManager = new FeaturesManager<GARRONOBeam>();
            _provider = null;
            Section = null;
            // Beams that are never filled from a source still carry non-null release torsors.
            ReleaseStart = new GARRONOGeometryTorsorClass();
            ReleaseEnd = new GARRONOGeometryTorsorClass();
        }

        /// <summary>
        /// Returns a beam without geometry, features or a place in the model when the provider has
        /// no profile data; only the full path reaches model.AddObject.
        /// </summary>
        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            var beam = new GARRONOBeamClass();
            SetInfo(beam);

            // get section from type name "NameStandard". This type symbol is added if not added before
            var sectStr = RevitSections.GetSectionFromGTCnames(Standard, Name, SyncType);
            // With no matching section the beam has no start or end section, but it is still built
            // and returned.
            if (sectStr != null && sectStr.Section != null)
            {
                beam.SectionStart = sectStr.Section;
                beam.SectionEnd = sectStr.Section;
            }

            LevelStructure lvlStructure = RevitLevels.GetLevelByName(LevelId);
            // If LevelId names no known level, the folder uses a resource string for undefined
            // levels instead.
            string sLevelName = lvlStructure != null ? lvlStructure.ALDENORLevel.Name : ResourceManager.GetString("Application_RevitBeam_ALDENORUndefinedLevelTitle");

            // Builds a three-part folder path, for example root "R", level "L1" and project "P"
            // give "R/L1/P".
            beam.Folder = ResourceManager.GetString("Application_ALDENOR_RevitToALDENORFolderName")
                                            + "/" + sLevelName
                                            + "/" + model.ProjectName;

            var profData = _provider.GetProfileData();
            if (profData == null)
                return beam;
            beam.Normal = profData.Normal.ToGeometryVector();
            beam.IsMirrored = Convert.ToInt32(profData.IsMirrored);
            beam.CADStart = profData.StartPoint.FeetToMeter().ToGeometryPoint();
            beam.CADEnd = profData.EndPoint.FeetToMeter().ToGeometryPoint();

            // For an arc the bulge is the offset from the chord midpoint to the arc midpoint, in
            // meters. For example, start (0,0,0), end (10,0,0) and mid (5,2,0) ft give (0,2,0) ft,
            // which is (0,0.6096,0) m. A straight beam gets a default-constructed vector.
            if (profData.MidPoint != null)
            {
                XYZ midPoint = RevitLinkUtils.GetMidPoint(profData.StartPoint, profData.EndPoint);
                XYZ vBulge = profData.MidPoint.Subtract(midPoint);
                beam.CADBulge = vBulge.FeetToMeter().ToGeometryVector();
            }
            else
                beam.CADBulge = new GARRONOGeometryVectorClass();

            beam.ReleaseStart = ReleaseStart;
            beam.ReleaseEnd = ReleaseEnd;
            // Casts the provider's numeric reference axis straight to eReferenceAxis, so both must
            // use the same values.
            beam.ReferenceAxis = (eReferenceAxis)profData.ReferenceAxis;
            beam.CutBackStart = profData.StartExtension.FeetToMeter();
            // Revit end extensions become cutbacks in meters. The profile's Y and Z offsets that
            // follow are stored as the object's X and Y offsets.
            beam.CutBackEnd = profData.EndExtension.FeetToMeter();

            (beam as IGREXObject4).OffsetOnX = profData.OffsetOnY.FeetToMeter();
            (beam as IGREXObject4).OffsetOnY = profData.OffsetOnZ.FeetToMeter();

            // Features are written after the beam's geometry is set and before the beam is added
            // to the model.
            _featManager.SetAdapter(new BeamAdapter(beam));
            _featManager.SaveToALDENOR(model);
            model.AddObject(beam);
            return beam;
        }

        /// <summary>
        /// Base info is copied even when the method returns false for a beam with no start section.
        /// </summary>
        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            base.SetFromALDENOR(garronoObject);

            GARRONOBeam beam = (GARRONOBeam)garronoObject;
            if (beam.SectionStart == null)
                return false;

            Section = beam.SectionStart;
            Name = Section.Name;
            // An empty section standard falls back to the section class.
            Standard = string.IsNullOrEmpty(Section.Standard) ? Section.Class : Section.Standard;

            // A user section that lacks a name or a standard gets a master type name, and the
            // beam's own name becomes the standard. Characters that are invalid in file names or
            // paths are stripped from it, so "B/1" becomes "B1".
            if (Section.Family == eSectionFamily.SectionFamilyUser)
            {
                if (string.IsNullOrEmpty(Name) || string.IsNullOrEmpty(Standard))
                {
                    Name = ResourceManager.GetString("Application_RevitBeam_ALDENORMasterTypeName");
                    Standard = beam.Name;
                    string badChars = new string(System.IO.Path.GetInvalidFileNameChars()) +
                                      new string(System.IO.Path.GetInvalidPathChars());
                    Regex removeInvalidChars = new Regex(string.Format("[{0}]", Regex.Escape(badChars)));
                    Standard = removeInvalidChars.Replace(Standard, "");
                }
            }
            if (Section is IGREXSectionType)
            {
                // Takes the profile type's enum name and trims every leading 'e', so a name "eX"
                // gives "X". A value with no enum name gives null, which is stored as the class.
                var className = Enum.GetName(typeof(eProfType), (Section as IGREXSectionType).Type);
                if (!string.IsNullOrEmpty(className))
                {
                    className = className.TrimStart('e');
                }
                Class = className;
            }
            else Class = Section.Class;
            ReleaseStart = RevitLinkUtils.TryCatch(() => beam.ReleaseStart);
            ReleaseEnd = RevitLinkUtils.TryCatch(() => beam.ReleaseEnd);
            //bottom flange width - it's more general since H beam will re-create it.
            if (Section.HasParameter("WebWidth") != 0) Width = Section.get_DoubleParameter("WebWidth").MeterToFeet();
            //bottom flange height - it's more general since H beam will re-create it.
            if (Section.HasParameter("WebHeight") != 0) Height = Section.get_DoubleParameter("WebHeight").MeterToFeet();
            //mostly it's metal

            var mat = RevitLinkUtils.TryCatch(() => beam.Material);
            // The beam counts as concrete only when a material could be read and its type is
            // concrete.
            IsConcrete = mat != null && mat.MaterialType == eMaterialType.MaterialConcrete;

            // The last argument records whether the section is a typed section.
            var info = new FamilyInfoImpl(SyncType, Standard, Name, Class, true, Section is IGREXSectionType);
            _provider = new ALDENORBeamProfileData(beam, info);

            // Features are read only after the provider exists, so a beam with no start section
            // loads no features.
            _featManager.SetAdapter(new BeamAdapter(beam));
            _featManager.SetFromALDENOR();

            return true;
        }

        /// <summary>
        /// The base result is overwritten, because the Advance Steel path is tried first. If that
        /// path fails and the element is a family instance, the instance is exported directly. Any
        /// other element returns false.
        /// </summary>
        public override bool SetFromRevit(Document doc, Reference reference)
        {
            bool result = base.SetFromRevit(doc, reference);

            Element element = doc.GetElement(reference);

            result = ExportBeamWithFabrication(doc, reference);

            if (!result && element != null && element is FamilyInstance)
            {
                var famInstance = (element as FamilyInstance);
                IsConcrete = famInstance.IsConcreteBeam();

                var sectStr = RevitSections.ExportSection(famInstance, SyncType, IsConcrete);
                if (sectStr == null || sectStr.Section == null)
                {
                    result = false;
                    return result;
                }

                Section = sectStr.Section;
                Name = Section.Name;
                Class = Section.Class;
                Standard = Section.Standard;

                // Releases come from the analytical counterpart of the physical beam.
                var asElement = famInstance.GetCounterPart<AnalyticalElement>(doc);

                ReleaseStart = RevitReleases.GetTorsor(asElement, RevitReleases.ReleaseStart);
                ReleaseEnd = RevitReleases.GetTorsor(asElement, RevitReleases.ReleaseEnd);
                _provider = new RevitBeamProfileData(element, doc, sectStr.ProfileInfo, Settings.AllowFamilyMapping, Settings.IgnoreBeamCutbacksOnExport);
                // The features manager gets the inverse of the start coordinate system that is
                // derived from the provider.
                var inv = RevitGeometryUtils.GetMatPhysCSStart(_provider).GetInverse();

                _featManager.SetFromRevit(doc, reference, inv, IsConcrete);

                result = true;
            }
            return result;
        }

        /// <summary>
        /// Returns null and creates nothing when there is no profile data, no symbol, a zero-length
        /// axis, or no new instance.
        /// </summary>
        public override Element CreateToRevit(UIApplication app, Element element)
        {
            Document doc = RevitLinkUtils.getActiveDocument(app);

            var profData = _provider.GetProfileData();
            if (profData == null)
                return null;

            Level level = null;

            // With no level matching LevelId, a level is looked up from the start point's
            // elevation.
            var lvlStructure = RevitLevels.GetLevelByName(LevelId);
            if (lvlStructure != null)
                level = lvlStructure.RevitLevel as Level;
            else
                level = RevitLevels.GetRevitLevel(app, profData.StartPoint.Z, 0.0);

            FamilySymbol symbol = RevitSymbols.GetOrCreateSymbol<FamilySymbol>(app, this);
            if (symbol == null)
                return null;

            // Revit needs a family symbol to be active before instances of it can be placed.
            if (!symbol.IsActive)
                symbol.Activate();

            // Start and end points within 0.0001 ft of each other would give a degenerate curve,
            // so nothing is placed.
            if (profData.StartPoint.IsAlmostEqualTo(profData.EndPoint, 0.0001))
                return null;
            Curve c = RevitLinkUtils.CreateCurve(profData.StartPoint, profData.EndPoint, profData.MidPoint);
            FamilyInstance instance = doc.Create.NewFamilyInstance(c, symbol, level, StructuralType.Beam);
            if (instance == null)
                return null;

            BeamUtils.SetReleases(instance, ReleaseStart, ReleaseEnd);

            BeamUtils.SetOptions(instance, app, profData);

            SetMaterial(instance);

            // Index 0 is the start of the beam and 1 is its end. A failure to disallow joins is
            // ignored and creation continues.
            if (Settings.DisableJoin)
            {
                try
                {
                    StructuralFramingUtils.DisallowJoinAtEnd(instance, 0);
                    StructuralFramingUtils.DisallowJoinAtEnd(instance, 1);
                }
                catch (Exception)
                { }
            }

            // Regenerates the document so the new instance's geometry is current before
            // fabrication data is attached.
            doc.Regenerate();

            SteelUtils.AddFabricationInformationForUnfoldedProfile(instance, doc, Section, profData);

            // add fabrication comment, phase and coating
            bool hasFabrInfo = false;
            // Fabrication data is attached only when a coating other than "-" is set or features
            // exist. The transaction is committed only when the attached object is an Advance
            // Steel beam; otherwise it is disposed without a commit.
            if ((!string.IsNullOrEmpty(Coating) && !Coating.Equals("-")) || _featManager.HasFeatures)
            {
                using (FabricationTransaction tr = new FabricationTransaction(doc, false, ResourceManager.GetString("R214"), true))
                {
                    FilerObject filerObj = SteelUtils.AddFabricationInformationForRevitElements(doc, new System.Collections.Generic.List<Reference>() { new Reference(instance) }).FirstOrDefault();
                    if (filerObj != null && filerObj is Modelling.Beam)
                    {
                        hasFabrInfo = true;
                        (filerObj as Modelling.Beam).Coating = Coating;
                        (filerObj as Modelling.Beam).Assembly = Phase;
                        (filerObj as Modelling.Beam).Note = PostIt;
                        (filerObj as Modelling.Beam).Role = JointTransferID;
                        tr.Commit();
                    }
                }
            }
            // Extensions are set on the Revit instance only when no fabrication data was attached.
            _featManager.CreateToRevit(doc, new Reference(instance));
            if(!hasFabrInfo)
                BeamUtils.SetExtensions(instance, profData);

            return instance;
        }

        public override SyncObjectType SyncType => SyncObjectType.Beam;

        /// <summary>
        /// Only a subelement reference, or an element that has fabrication data, is examined. The
        /// method returns true only when the attached object is an Advance Steel beam whose section
        /// can be exported.
        /// </summary>
        private bool ExportBeamWithFabrication(Document doc, Reference reference)
        {
            bool result = false;

            Element element = doc.GetElement(reference);

            //case 01: try to export as AS beam
            if (reference.IsSubelement() || (element != null && element.HasFabrication()))
            {
                using (FabricationTransaction tr = new FabricationTransaction(doc, true, ResourceManager.GetString("R186")))
                {
                    //try to export AS filer object if attached.
                    FilerObject filerObj = SteelUtils.GetFilerObject(doc, reference);
                    if (filerObj != null && filerObj is Modelling.Beam)
                    {
                        IsConcrete = false;
                        Modelling.Beam beam = filerObj as Modelling.Beam;
                        var sectStr = RevitSections.ExportSection(beam, SyncType);
                        if (sectStr == null || sectStr.Section == null)
                        {
                            result = false;
                            return result;
                        }

                        Section = sectStr.Section;
                        Name = Section.Name;
                        Class = Section.Class;
                        Standard = Section.Standard;
                        // The provider reads its geometry from the Advance Steel beam, not from
                        // the Revit element.
                        _provider = new ASBeamProfileData(beam);
                        _featManager.SetFromAS(doc, beam);

                        result = true;
                    }
                }
            }

            return result;
        }
    }
}
