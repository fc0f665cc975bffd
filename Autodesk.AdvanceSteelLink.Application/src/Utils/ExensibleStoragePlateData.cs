/*
 * Holds one plate's geometry and its features in the shape the plate storage schema expects, so
 * that schema creation, saving and reading all work from the same object. The constants are the
 * schema field names. Each per-feature name gets the feature index appended, so feature 0 uses
 * "featVertices0" and feature 1 uses "featVertices1". The feature collections are parallel and are
 * indexed by feature number.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Collections.Generic;



namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    /// <summary>
    /// This class is a struct for uniform handling of retrieving/ setting the data required for the ExtensibleStorage of the plates
    /// </summary>
    public class ExensibleStoragePlateData
    {
        public const string ParamPoints = "vertices";
        public const string ParamBulges = "bulges";
        public const string ParamNormal = "platenormal";
        public const string ParamThickness = "thickness";
        public const string ParamOffset = "offset";

        /// <summary>
        /// NoOfFeatures decides how many indexed per-feature fields the schema gets and how many
        /// entries are written or read. Each feature list must hold at least that many items.
        /// </summary>
        public const string ParamNoFeat = "numberOfFeats";
        public const string ParamFeatPoints = "featVertices";
        public const string ParamFeatBulges = "featBulges";
        public const string ParamFeatCSOrig = "featCSOrig";
        public const string ParamFeatCSX = "featCSxAxis";
        public const string ParamFeatCSY = "featCSyAxis";

        public IList<XYZ> Points { get; set; }

        public IList<double> Bulges { get; set; }

        /// <summary>
        /// Normal of the plate on the 0 point of its CS
        /// </summary>
        public XYZ Normal { get; set; }

        public double Thickness { get; set; }

        public double Offset { get; set; }

        public int NoOfFeatures { get; set; }

        public IList<List<XYZ>> FeaturesPoints { get; set; }

        public IList<List<double>> FeaturesBulges { get; set; }

        public List<XYZ> featCSOrig { get; set; }

        public IList<XYZ> featCSxAxis { get; set; }

        public IList<XYZ> featCSyAxis { get; set; }


        /// <summary>
        /// Starts with empty lists, zero thickness and offset, and a zero vector as the normal. A
        /// reader that finds no stored value leaves these defaults in place.
        /// </summary>
        public ExensibleStoragePlateData()
        {
            Points = new List<XYZ>();
            Bulges = new List<double>();
            Normal = new XYZ();
            Thickness = 0.0;
            Offset = 0.0;
            NoOfFeatures = 0;
            FeaturesPoints = new List<List<XYZ>>();
            FeaturesBulges = new List<List<double>>();
            featCSOrig = new List<XYZ>();
            featCSxAxis = new List<XYZ>();
            featCSyAxis = new List<XYZ>();
        }
    }
}
