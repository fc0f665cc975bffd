// Working replacement for the exchange-model COM library (ADVANCEEXCHANGEMODELLib21), which cannot be
// had here: objects that keep every value set on them, a model that holds its objects, and a plain
// XML file format of its own so that a model is written to a file and read back.
// Only the members that the add-in calls are here.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace ADVANCEEXCHANGEMODELLib21
{
    /// <summary>
    /// Common implementation of all exchange objects. Every value lives in Values under the name of
    /// its member (lists under "Name[]"), so the file format writes and reads them all generically.
    /// Each class declares its interfaces; the members they share are implemented here once.
    /// </summary>
    public abstract class GREXItem
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        internal T Get<T>([CallerMemberName] string n = null) => Values.TryGetValue(n, out var v) && v is T t ? t : default(T);
        internal void Set(object v, [CallerMemberName] string n = null) => Values[n] = v;
        string Str([CallerMemberName] string n = null) => Get<string>(n) ?? "";
        double Dbl([CallerMemberName] string n = null) => Get<double>(n);
        internal List<object> L(string n) => (List<object>)(Values.TryGetValue(n + "[]", out var v) ? v : Values[n + "[]"] = new List<object>());
        T At<T>(string n, int i) => (T)L(n)[i];

        // object, member
        public int ID { get => Get<int>(); set => Set(value); }
        public string Name { get => Str(); set => Set(value); }
        public string Folder { get => Str(); set => Set(value); }
        public double OffsetOnX { get => Dbl(); set => Set(value); }
        public double OffsetOnY { get => Dbl(); set => Set(value); }
        public GARRONOMaterial Material { get => Get<GARRONOMaterial>(); set => Set(value); }
        public GARRONOLevel Level { get => Get<GARRONOLevel>(); set => Set(value); }
        public string Mark { get => Str(); set => Set(value); }
        public string SinglePartMark { get => Str(); set => Set(value); }
        public string Coating { get => Str(); set => Set(value); }
        public string Phase { get => Str(); set => Set(value); }
        public string PostIt { get => Str(); set => Set(value); }
        public string Role { get => Str(); set => Set(value); }
        public int Number { get => Get<int>(); set => Set(value); }
        public void LinkExternalReference(string name) => Set(name, "ExternalReference");
        public void AddCutOut(IGREXCutOut c) => L("CutOut").Add(c);
        public int NbOfCutOuts => L("CutOut").Count;
        public IGREXCutOut get_CutOut(int i) => At<IGREXCutOut>("CutOut", i);
        public void AddHole(GARRONOHole h) => L("Hole").Add(h);
        public int NbOfHoles => L("Hole").Count;
        public GARRONOHole get_Hole(int i) => At<GARRONOHole>("Hole", i);

        // lines
        public GARRONOGeometryPoint CADStart { get => Get<GARRONOGeometryPoint>(); set => Set(value); }
        public GARRONOGeometryPoint CADEnd { get => Get<GARRONOGeometryPoint>(); set => Set(value); }
        public GARRONOGeometryVector CADBulge { get => Get<GARRONOGeometryVector>(); set => Set(value); }
        public GARRONOGeometryVector AnalyticBulge { get => Get<GARRONOGeometryVector>(); set => Set(value); }
        public IGREXSection SectionStart { get => Get<IGREXSection>(); set => Set(value); }
        public IGREXSection SectionEnd { get => Get<IGREXSection>(); set => Set(value); }
        public GARRONOGeometryTorsor ReleaseStart { get => Get<GARRONOGeometryTorsor>(); set => Set(value); }
        public GARRONOGeometryTorsor ReleaseEnd { get => Get<GARRONOGeometryTorsor>(); set => Set(value); }
        public double CutBackStart { get => Dbl(); set => Set(value); }
        public double CutBackEnd { get => Dbl(); set => Set(value); }
        public int IsMirrored { get => Get<int>(); set => Set(value); }
        public eReferenceAxis ReferenceAxis { get => Get<eReferenceAxis>(); set => Set(value); }
        public GARRONOGeometryVector get_SegmentNormal(int i) => At<GARRONOGeometryVector>("SegmentNormal", i);

        // surfaces, contours, sections: points with their bulges
        public GARRONOGeometryVector Normal { get => Get<GARRONOGeometryVector>(); set => Set(value); }
        public double Thickness { get => Dbl(); set => Set(value); }
        public double Offset { get => Dbl(); set => Set(value); }
        public void AddPoint(GARRONOGeometryPoint p) => L("Point").Add(p);
        public int NbOfPoints => L("Point").Count;
        public GARRONOGeometryPoint get_Point(int i) => At<GARRONOGeometryPoint>("Point", i);
        public void AddBulge(double b) => L("Bulge").Add(b);
        public double get_Bulge(int i) => At<double>("Bulge", i);
        public GARRONOGeometryVector AxeDirection { get => Get<GARRONOGeometryVector>(); set => Set(value); }
        public GARRONOGeometryPoint AxeOrigin { get => Get<GARRONOGeometryPoint>(); set => Set(value); }
        public GARRONOGeometryPoint CADStartPoint { get => Get<GARRONOGeometryPoint>(); set => Set(value); }
        public GARRONOGeometryPoint CADEndPoint { get => Get<GARRONOGeometryPoint>(); set => Set(value); }
        public double CylinderRadius { get => Dbl(); set => Set(value); }
        public int HasZclip1 { get => Get<int>(); set => Set(value); }
        public int HasZclip2 { get => Get<int>(); set => Set(value); }
        public double Zclip1Distance { get => Dbl(); set => Set(value); }
        public double Zclip2Distance { get => Dbl(); set => Set(value); }
        public GARRONOGeometryVector Zclip1Normal { get => Get<GARRONOGeometryVector>(); set => Set(value); }
        public GARRONOGeometryVector Zclip2Normal { get => Get<GARRONOGeometryVector>(); set => Set(value); }
        public GARRONOCoordinateSystem CoordinateSystem { get => Get<GARRONOCoordinateSystem>(); set => Set(value); }
        public double Radius { get => Dbl(); set => Set(value); }

        // folded plates
        public void AddFold(GARRONOPlateFold f) => L("Fold").Add(f);
        public int NbOfFolds => L("Fold").Count;
        public GARRONOPlateFold get_Fold(int i) => At<GARRONOPlateFold>("Fold", i);
        public int MainFoldID { get => Get<int>(); set => Set(value); }
        public void AddFoldRelation(GARRONOPlateFoldRelation r) => L("FoldRelation").Add(r);
        public int NbOfFoldRelations => L("FoldRelation").Count;
        public GARRONOPlateFoldRelation get_FoldRelation(int i) => At<GARRONOPlateFoldRelation>("FoldRelation", i);
        public GARRONOPlateFold Fold1 { get => Get<GARRONOPlateFold>(); set => Set(value); }
        public GARRONOGeometryPoint StartPoint { get => Get<GARRONOGeometryPoint>(); set => Set(value); }

        // footings, nodes, holes
        public int WallID { get => Get<int>(); set => Set(value); }
        public IGREXSection Section { get => Get<IGREXSection>(); set => Set(value); }
        public GARRONOGeometryPoint Origin { get => Get<GARRONOGeometryPoint>(); set => Set(value); }
        public double Angle { get => Dbl(); set => Set(value); }
        public void put_Volume(double a, double b, double c) { Set(a, "Volume1"); Set(b, "Volume2"); Set(c, "Volume3"); }
        public void get_Volume(out double a, out double b, out double c) { a = Dbl("Volume1"); b = Dbl("Volume2"); c = Dbl("Volume3"); }
        public eHoleType Type { get => Get<eHoleType>(); set => Set(value); }
        public double Diameter { get => Dbl(); set => Set(value); }
        public double Depth { get => Dbl(); set => Set(value); }
        public double Length { get => Dbl(); set => Set(value); }
        public double Alpha { get => Dbl(); set => Set(value); }
        public double HeadDiameter { get => Dbl(); set => Set(value); }
        public double SunkDepth { get => Dbl(); set => Set(value); }
        public int Tapping { get => Get<int>(); set => Set(value); }
        public void AddLocation(GARRONOGeometryPoint p) => L("Location").Add(p);
        public int NbOfLocations => L("Location").Count;
        public GARRONOGeometryPoint get_Location(int i) => At<GARRONOGeometryPoint>("Location", i);
        public GARRONOGeometryPoint[] Location => L("Location").Cast<GARRONOGeometryPoint>().ToArray();

        // bolts, anchors, welds
        public string Norm { get => Str(); set => Set(value); }
        public string BoltSet { get => Str(); set => Set(value); }
        public string AnchorType { get => Str(); set => Set(value); }
        public string AnchorSet { get => Str(); set => Set(value); }
        public double DistanceOnX { get => Dbl(); set => Set(value); }
        public double DistanceOnY { get => Dbl(); set => Set(value); }
        public int NumberOnX { get => Get<int>(); set => Set(value); }
        public int NumberOnY { get => Get<int>(); set => Set(value); }
        public ePlaceOfAssembly PlaceOfAssembly { get => Get<ePlaceOfAssembly>(); set => Set(value); }
        public eOrientationType Orientation { get => Get<eOrientationType>(); set => Set(value); }
        public void AddOrientationVector(GARRONOGeometryVector v) => L("OrientationVector").Add(v);
        public void AddConnectedObject(IGREXMember m) => L("ConnectedObject").Add(m);
        public int NbOfConnectedObjects => L("ConnectedObject").Count;
        public IGREXMember get_ConnectedObject(int i) => At<IGREXMember>("ConnectedObject", i);
        public string AdditionalData { get => Str(); set => Set(value); }
        public int FaceType { get => Get<int>(); set => Set(value); }
        public int WeldType { get => Get<int>(); set => Set(value); }
        public string WeldPreparation { get => Str(); set => Set(value); }
        public GARRONOGeometryPoint Point { get => Get<GARRONOGeometryPoint>(); set => Set(value); }

        // joints, grids, levels
        public string InternalName { get => Str(); set => Set(value); }
        public GREXParameters<string> StringParameter => new GREXParameters<string>(this, "StringParameter");
        public string get_StringParameter(string name) => StringParameter[name];
        public int Version { get => Get<int>(); set => Set(value); }
        public void AddParameter(string name, object value) { L("ParameterName").Add(name); L("ParameterValue").Add(value); }
        public int NbOfParameters => L("ParameterName").Count;
        public string get_ParameterName(int i) => At<string>("ParameterName", i);
        public object get_ParameterValue(int i) => L("ParameterValue")[i];
        public int NbOfLinks => L("Link").Count;
        public object get_Link(int i) => L("Link")[i];
        public eApprovalStatus ApprovalStatus { get => Get<eApprovalStatus>(); set => Set(value); }
        public void AddGridLineX(GARRONOGridLine l) => L("GridLineX").Add(l);
        public int NbOfXGridLines => L("GridLineX").Count;
        public int NbOfYGridLines => L("GridLineY").Count;
        public GARRONOGridLine get_GridLineX(int i) => At<GARRONOGridLine>("GridLineX", i);
        public GARRONOGridLine get_GridLineY(int i) => At<GARRONOGridLine>("GridLineY", i);
        public GARRONOGeometryPoint Start { get => Get<GARRONOGeometryPoint>(); set => Set(value); }
        public GARRONOGeometryPoint End { get => Get<GARRONOGeometryPoint>(); set => Set(value); }
        public double AltSup { get => Dbl(); set => Set(value); }
        public double AltInf { get => Dbl(); set => Set(value); }
        public int Index { get => Get<int>(); set => Set(value); }

        // loads, efforts, supports
        public string LoadCase { get => Str(); set => Set(value); }
        public int LoadCaseNumber { get => Get<int>(); set => Set(value); }
        public eLoadNature LoadNature { get => Get<eLoadNature>(); set => Set(value); }
        public eLoadOrientation LoadOrientation { get => Get<eLoadOrientation>(); set => Set(value); }
        public void AddTorsor(GARRONOGeometryTorsor t) => L("Torsor").Add(t);
        public int NbOfTorsors => L("Torsor").Count;
        public GARRONOGeometryTorsor get_Torsor(int i) => At<GARRONOGeometryTorsor>("Torsor", i);
        public GARRONOGeometryTorsor Torsor { get => Get<GARRONOGeometryTorsor>(); set => Set(value); }
        public GARRONOGeometryTorsor Release { get => Get<GARRONOGeometryTorsor>(); set => Set(value); }
        public object Link { get => Get<object>(); set => Set(value); }
        public void AddLink(object o) => L("Link").Add(o);
        public void AddEffort(int loadCase, GARRONOEffort e) => L("Effort").Add(e);
        public void AddNodeRelation(eNodeRelation r) => L("NodeRelation").Add(r);

        // materials
        public eMaterialType MaterialType { get => Get<eMaterialType>(); set => Set(value); }
        public double Density { get => Dbl(); set => Set(value); }
        public double Young { get => Dbl(); set => Set(value); }
        public double Poisson { get => Dbl(); set => Set(value); }
        public double Amort { get => Dbl(); set => Set(value); }
        public double Fck { get => Dbl(); set => Set(value); }
        public double Fyk { get => Dbl(); set => Set(value); }
        public double Fy { get => Dbl(); set => Set(value); }
        public double Fu { get => Dbl(); set => Set(value); }
        public double AngleDiff { get => Dbl(); set => Set(value); }
        public double ThermalCoef { get => Dbl(); set => Set(value); }

        // geometry
        public double X { get => Dbl(); set => Set(value); }
        public double Y { get => Dbl(); set => Set(value); }
        public double Z { get => Dbl(); set => Set(value); }
        public GARRONOGeometryVector Xaxis { get => Get<GARRONOGeometryVector>(); set => Set(value); }
        public GARRONOGeometryVector Yaxis { get => Get<GARRONOGeometryVector>(); set => Set(value); }
        public double Fx { get => Dbl(); set => Set(value); }
        public double Fz { get => Dbl(); set => Set(value); }
        public double Mx { get => Dbl(); set => Set(value); }
        public double My { get => Dbl(); set => Set(value); }
        public double Mz { get => Dbl(); set => Set(value); }
    }

    /// <summary>Named parameters of an object (section dimensions, joint strings), kept in its values.</summary>
    public sealed class GREXParameters<T>
    {
        readonly GREXItem _owner;
        readonly string _kind;
        internal GREXParameters(GREXItem owner, string kind) { _owner = owner; _kind = kind; }
        public T this[string name] { get => _owner.Get<T>(_kind + ":" + name); set => _owner.Set(value, _kind + ":" + name); }
    }
}
