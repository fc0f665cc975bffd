/*
 * Converts structural loads between Revit and the GARRONO exchange model. A load's name, load
 * case, nature, orientation, points, forces and moments are kept as properties that both
 * directions read and write. SetFromRevit fills the name, case, nature and orientation from a
 * Revit load element. SetFromALDENOR reads points and torsors from a GARRONOLoad. GetALDENORObject
 * writes the same state into a new GARRONOLoad and adds it to the model. Subclasses supply the
 * torsor encoding through Create and GetForcesFromTorsor, while SetLoadCaseId and SetOrientation
 * push the case and orientation back onto a Revit load element.
 */
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using ADVANCEEXCHANGEMODELLib21;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.Application.Objects.Loads
{
    /// <summary>
    /// Forces[i] and Moments[i] together describe the i-th torsor, while Points is kept separately
    /// and its length need not match the torsor count.
    /// </summary>
    public abstract class RevitLoadBase : RevitObject
    {
        public abstract RevitLoadType LoadType { get; }
        /// <summary>
        /// Builds one torsor from a force and a moment; momentVector arrives as null when the
        /// export finds fewer moments than forces.
        /// </summary>
        public abstract GARRONOGeometryTorsor Create(XYZ forceVector, XYZ momentVector);
        /// <summary>
        /// Inverse of Create, used on import; both outputs are appended to Forces and Moments.
        /// </summary>
        public abstract void GetForcesFromTorsor(GARRONOGeometryTorsor torsor, out XYZ forceVector, out XYZ momentVector);

        /// <summary>
        /// Empty strings and empty lists let GetALDENORObject run on a fresh object: the nature ""
        /// maps to J3D_LNATURE_OTHER and both loops do nothing.
        /// </summary>
        public RevitLoadBase()
        {
            Name = string.Empty;
            LoadCaseName = string.Empty;
            LoadNatureName = string.Empty;
            Orientation = eLoadOrientation.J3D_GLOBAL_LOAD_ORIENTATION;
            Points = new List<XYZ>();
            Forces = new List<XYZ>();
            Moments = new List<XYZ>();
        }

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            var load = new GARRONOLoad();
            SetInfo(load);

            load.LoadOrientation = Orientation;
            load.Name = Name;
            load.LoadCase = LoadCaseName;
            // The nature text is matched case-insensitively, so "Wind" and "WIND" both give
            // J3D_LNATURE_WIND, and unrecognised text gives J3D_LNATURE_OTHER.
            load.LoadNature = GetLoadNature(LoadNatureName);

            for (int i = 0; i < Points.Count; i++)
            {
                load.AddPoint(Points[i].ToGeometryPoint());
            }

            // One torsor per force: with 3 forces and 2 moments, the third torsor gets a null
            // moment, and any moments beyond Forces.Count are not exported.
            for (int i = 0; i < Forces.Count; i++)
            {
                var torsor = Create(Forces[i], i < Moments.Count ? Moments[i] : null);
                load.AddTorsor(torsor);
            }

            model.AddObject(load);
            return load;
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            // The base state is set before the cast, so it is filled even for the fields below.
            base.SetFromALDENOR(garronoObject);

            var aldenorLoad = garronoObject as GARRONOLoad;

            Name = aldenorLoad.Name;
            LoadCaseName = aldenorLoad.LoadCase;
            LoadNatureName = GetLoadNature(aldenorLoad.LoadNature);
            Orientation = aldenorLoad.LoadOrientation;

            // points
            var nbPoints = aldenorLoad.NbOfPoints;
            // Points are appended to the existing list, not replacing it, and null points are
            // skipped, so Points can end up shorter than NbOfPoints.
            for (int i = 0; i < nbPoints; i++)
            {
                var point = aldenorLoad.get_Point(i);
                if (null != point)
                {
                    // Exchange coordinates are converted with MeterToFeet before being stored as
                    // Revit XYZ values.
                    Points.Add(point.ToXYZ().MeterToFeet());
                }
            }

            // forces and moments
            var nbTorsor = aldenorLoad.NbOfTorsors;
            for (int i = 0; i < nbTorsor; i++)
            {
                var torsor = aldenorLoad.get_Torsor(i);
                if (null != torsor)
                {
                    // Each non-null torsor adds exactly one force and one moment, so after import
                    // both lists have the same length and index i still pairs them.
                    GetForcesFromTorsor(torsor, out XYZ forceVector, out XYZ momentVector);
                    Forces.Add(forceVector);
                    Moments.Add(momentVector);
                }
            }

            return true;
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            // The base is filled before the type check, so its state changes even when this method
            // returns false.
            base.SetFromRevit(doc, reference);

            var element = doc.GetElement(reference);

            // Anything other than a structural load is rejected; points, forces and moments are
            // not read here.
            if (!(element is Autodesk.Revit.DB.Structure.LoadBase))
            {
                return false;
            }

            var revitLoad = element as Autodesk.Revit.DB.Structure.LoadBase;
            Name = revitLoad.Name;
            LoadCaseName = revitLoad.LoadCaseName;
            LoadNatureName = revitLoad.LoadNatureName;
            // Revit's OrientTo is translated through the LoadOrientTo overload of GetOrientation
            // below.
            Orientation = GetOrientation(revitLoad.OrientTo);
            return true;
        }

        /// <summary>
        /// Marks every load subclass as a Load for synchronisation.
        /// </summary>
        public override SyncObjectType SyncType => SyncObjectType.Load;
        public string Name { get; set; }
        public string LoadCaseName { get; set; }
        public string LoadNatureName { get; set; }
        public eLoadOrientation Orientation { get; set; }
        public List<XYZ> Points { get; set; }
        public List<XYZ> Forces { get; set; }
        public List<XYZ> Moments { get; set; }

        /// <summary>
        /// Lower-cases the name before matching. Null or empty gives OTHER, and so does any text
        /// without an exact match, such as "Dead load".
        /// </summary>
        public eLoadNature GetLoadNature(string name)
        {
            var nature = eLoadNature.J3D_LNATURE_OTHER;
            if (string.IsNullOrEmpty(name))
            {
                return nature;
            }

            var natureName = name.ToLower();
            switch (natureName)
            {
                case "dead":
                    nature = eLoadNature.J3D_LNATURE_DEAD;
                    break;
                case "live":
                    nature = eLoadNature.J3D_LNATURE_LIVE;
                    break;
                case "wind":
                    nature = eLoadNature.J3D_LNATURE_WIND;
                    break;
                case "snow":
                    nature = eLoadNature.J3D_LNATURE_SNOW;
                    break;
                case "roof":
                    nature = eLoadNature.J3D_LNATURE_ROOF;
                    break;
                case "accidental":
                    nature = eLoadNature.J3D_LNATURE_ACCIDENTAL;
                    break;
                case "temperature":
                    nature = eLoadNature.J3D_LNATURE_TEMPERATURE;
                    break;
                case "seismic":
                    nature = eLoadNature.J3D_LNATURE_SEISMIC;
                    break;
                case "combination":
                    nature = eLoadNature.J3D_LNATURE_COMBINATION;
                    break;
                case "selfweight":
                    nature = eLoadNature.J3D_LNATURE_SELFWEIGHT;
                    break;
                case "dynamictemporal":
                    nature = eLoadNature.J3D_LNATURE_DYNAMICTEMPORAL;
                    break;
                default:
                    nature = eLoadNature.J3D_LNATURE_OTHER;
                    break;
            }

            return nature;
        }

        /// <summary>
        /// Reverse of the string overload, returning capitalised names. An enum value with no case
        /// keeps the initial "Dead". Round trip example: "SNOW" becomes J3D_LNATURE_SNOW, which
        /// becomes "Snow".
        /// </summary>
        public string GetLoadNature(eLoadNature loadNature)
        {
            string name = "Dead";
            switch (loadNature)
            {
                case eLoadNature.J3D_LNATURE_DEAD:
                    name = "Dead";
                    break;
                case eLoadNature.J3D_LNATURE_LIVE:
                    name = "Live";
                    break;
                case eLoadNature.J3D_LNATURE_WIND:
                    name = "Wind";
                    break;
                case eLoadNature.J3D_LNATURE_SNOW:
                    name = "Snow";
                    break;
                case eLoadNature.J3D_LNATURE_ROOF:
                    name = "Roof";
                    break;
                case eLoadNature.J3D_LNATURE_ACCIDENTAL:
                    name = "Accidental";
                    break;
                case eLoadNature.J3D_LNATURE_TEMPERATURE:
                    name = "Temperature";
                    break;
                case eLoadNature.J3D_LNATURE_SEISMIC:
                    name = "Seismic";
                    break;
                case eLoadNature.J3D_LNATURE_COMBINATION:
                    name = "Combination";
                    break;
                case eLoadNature.J3D_LNATURE_SELFWEIGHT:
                    name = "SelfWeight";
                    break;
                case eLoadNature.J3D_LNATURE_DYNAMICTEMPORAL:
                    name = "DynamicTemporal";
                    break;
                case eLoadNature.J3D_LNATURE_OTHER:
                    name = "Other";
                    break;
            }

            return name;
        }

        /// <summary>
        /// Maps HostLocalCoordinateSystem to beam orientation and Project to horizontal projection.
        /// WorkPlane, and any Revit value not listed, gives global orientation.
        /// </summary>
        public eLoadOrientation GetOrientation(LoadOrientTo orientation)
        {
            var ori = eLoadOrientation.J3D_GLOBAL_LOAD_ORIENTATION;
            switch (orientation)
            {
                case LoadOrientTo.HostLocalCoordinateSystem:
                    ori = eLoadOrientation.J3D_BEAM_ORIENTATION;
                    break;
                case LoadOrientTo.Project:
                    ori = eLoadOrientation.J3D_HORIZONTAL_PROJECTION;
                    break;
                case LoadOrientTo.WorkPlane:
                    ori = eLoadOrientation.J3D_GLOBAL_LOAD_ORIENTATION;
                    break;
            }

            return ori;
        }

        /// <summary>
        /// Not a full inverse of the overload above. A Revit value that is not listed imports as
        /// global and exports back as WorkPlane. An exchange value that is not listed falls back to
        /// Project.
        /// </summary>
        public LoadOrientTo GetOrientation(eLoadOrientation orientation)
        {
            var ori = LoadOrientTo.Project;
            switch (orientation)
            {
                case eLoadOrientation.J3D_BEAM_ORIENTATION:
                    ori = LoadOrientTo.HostLocalCoordinateSystem;
                    break;
                case eLoadOrientation.J3D_HORIZONTAL_PROJECTION:
                    ori = LoadOrientTo.Project;
                    break;
                case eLoadOrientation.J3D_GLOBAL_LOAD_ORIENTATION:
                    ori = LoadOrientTo.WorkPlane;
                    break;
            }

            return ori;
        }

        /// <summary>
        /// Only eight nature names have categories, and "roof" becomes RoofLive. Combination,
        /// selfweight, dynamictemporal, other text, null and empty all give Dead.
        /// </summary>
        public LoadCaseCategory GetNatureCategory(string loadNature)
        {
            var category = LoadCaseCategory.Dead;
            if (string.IsNullOrEmpty(loadNature))
            {
                return category;
            }

            var natureName = loadNature.ToLower();
            switch (natureName)
            {
                case "dead":
                    category = LoadCaseCategory.Dead;
                    break;
                case "live":
                    category = LoadCaseCategory.Live;
                    break;
                case "wind":
                    category = LoadCaseCategory.Wind;
                    break;
                case "snow":
                    category = LoadCaseCategory.Snow;
                    break;
                case "roof":
                    category = LoadCaseCategory.RoofLive;
                    break;
                case "accidental":
                    category = LoadCaseCategory.Accidental;
                    break;
                case "temperature":
                    category = LoadCaseCategory.Temperature;
                    break;
                case "seismic":
                    category = LoadCaseCategory.Seismic;
                    break;
            }

            return category;
        }

        /// <summary>
        /// Finds a load case by exact, case-sensitive name, creating it if absent, then writes its
        /// id into the element's LOAD_CASE_ID_PARAM. Null arguments or a non-load element return
        /// without changes.
        /// </summary>
        public void SetLoadCaseId(Autodesk.Revit.UI.UIApplication app, Document doc, Element element)
        {
            if (null == app || null == doc || null == element)
            {
                return;
            }

            if (!(element is Autodesk.Revit.DB.Structure.LoadBase))
            {
                return;
            }

            // Check if the load case is already in the model
            var loadCase = app.GetElementsFromModel<LoadCase>().Where(x => x.Name.Equals(LoadCaseName)).FirstOrDefault();
            if (loadCase == null)
            {
                // The nature is looked up only when the case has to be created, and it is created
                // under LoadNatureName if missing. An existing case keeps whatever nature it
                // already has.
                var loadNature = app.GetElementsFromModel<LoadNature>().Where(x => x.Name.Equals(LoadNatureName)).FirstOrDefault();
                if (loadNature == null)
                {
                    loadNature = LoadNature.Create(doc, LoadNatureName);
                }

                // The category comes from GetNatureCategory, so a case created for a "combination"
                // nature gets the Dead category.
                loadCase = LoadCase.Create(doc, LoadCaseName, loadNature.Id, GetNatureCategory(LoadNatureName));
            }

            if (null != loadCase)
            {
                var parameter = element.get_Parameter(BuiltInParameter.LOAD_CASE_ID_PARAM);
                ParameterUtils.SetParameterValue(ref parameter, loadCase.Id);
            }
        }

        /// <summary>
        /// Converts Orientation back to LoadOrientTo. It is assigned only if the load permits that
        /// value; otherwise the element keeps its current orientation and nothing is reported.
        /// </summary>
        public void SetOrientation(Element element)
        {
            if (null == element || !(element is Autodesk.Revit.DB.Structure.LoadBase))
            {
                return;
            }

            var orientationTo = GetOrientation(Orientation);
            if ((element as Autodesk.Revit.DB.Structure.LoadBase).IsOrientToPermitted(orientationTo))
            {
                (element as Autodesk.Revit.DB.Structure.LoadBase).OrientTo = orientationTo;
            }
        }
    }
}
