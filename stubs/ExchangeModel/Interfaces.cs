// Working replacement for the exchange-model COM library (ADVANCEEXCHANGEMODELLib21): its interfaces,
// its coclass interfaces (GARRONOxxx, created with new through [CoClass]) with their GARRONOxxxClass
// classes, and its enumerations. Only the members that the add-in calls are declared.
using System;
using System.Runtime.InteropServices;

namespace ADVANCEEXCHANGEMODELLib21
{
    public interface IGREXObject { int ID { get; set; } string Name { get; set; } string Folder { get; set; } }
    public interface IGREXObject4 : IGREXObject { double OffsetOnX { get; set; } double OffsetOnY { get; set; } }
    public interface IGREXExternalReferenceLink { void LinkExternalReference(string name); }

    public interface IGREXMember : IGREXObject
    {
        GARRONOMaterial Material { get; set; }
        GARRONOLevel Level { get; set; }
        string Mark { get; set; }
        string SinglePartMark { get; set; }
        string Coating { get; set; }
        string Phase { get; set; }
        string PostIt { get; set; }
        string Role { get; set; }
        int Number { get; set; }
        void AddCutOut(IGREXCutOut cutOut);
        int NbOfCutOuts { get; }
        IGREXCutOut get_CutOut(int index);
        void AddHole(GARRONOHole hole);
        int NbOfHoles { get; }
        GARRONOHole get_Hole(int index);
    }

    public interface IGREXLine : IGREXMember
    {
        GARRONOGeometryPoint CADStart { get; set; }
        GARRONOGeometryPoint CADEnd { get; set; }
        GARRONOGeometryVector CADBulge { get; set; }
        GARRONOGeometryVector AnalyticBulge { get; set; }
        GARRONOGeometryVector Normal { get; set; }
        IGREXSection SectionStart { get; set; }
        IGREXSection SectionEnd { get; set; }
        GARRONOGeometryTorsor ReleaseStart { get; set; }
        GARRONOGeometryTorsor ReleaseEnd { get; set; }
        double CutBackStart { get; set; }
        double CutBackEnd { get; set; }
        int IsMirrored { get; set; }
        eReferenceAxis ReferenceAxis { get; set; }
    }
    public interface IGREXBeam : IGREXLine { }
    public interface IGREXColumn : IGREXLine { }
    public interface IGREXPolyBeam : IGREXLine, IGREXPoints { GARRONOGeometryVector get_SegmentNormal(int index); }

    /// <summary>A polygon: points, each with the bulge of the segment that starts there.</summary>
    public interface IGREXPoints
    {
        void AddPoint(GARRONOGeometryPoint point);
        int NbOfPoints { get; }
        GARRONOGeometryPoint get_Point(int index);
        void AddBulge(double bulge);
        double get_Bulge(int index);
    }
    public interface IGREXSurface : IGREXMember, IGREXPoints
    {
        double Thickness { get; set; }
        double Offset { get; set; }
        GARRONOGeometryVector Normal { get; set; }
    }
    public interface IGREXPlate : IGREXSurface { }
    public interface IGREXSlab : IGREXSurface { }
    public interface IGREXWall : IGREXSurface
    {
        GARRONOGeometryVector AxeDirection { get; set; }
        GARRONOGeometryPoint AxeOrigin { get; set; }
        GARRONOGeometryPoint CADStartPoint { get; set; }
        GARRONOGeometryPoint CADEndPoint { get; set; }
        double CylinderRadius { get; set; }
    }
    public interface IGREXFootingI : IGREXMember
    {
        GARRONOGeometryPoint Origin { get; set; }
        double Angle { get; set; }
        void put_Volume(double a, double b, double c);
        void get_Volume(out double a, out double b, out double c);
    }
    /// <summary>A continuous footing under a wall: its wall's ID, its axis and the section across it.</summary>
    public interface IGREXFootingC : IGREXMember
    {
        int WallID { get; set; }
        GARRONOGeometryPoint CADStartPoint { get; set; }
        GARRONOGeometryPoint CADEndPoint { get; set; }
        GARRONOGeometryVector CADBulge { get; set; }
        IGREXSection Section { get; set; }
    }

    public interface IGREXCutOut : IGREXObject { GARRONOCoordinateSystem CoordinateSystem { get; set; } }
    public interface IGREXHole : IGREXObject
    {
        GARRONOCoordinateSystem CoordinateSystem { get; set; }
        eHoleType Type { get; set; }
        double Diameter { get; set; }
        double Depth { get; set; }
        double Length { get; set; }
        double Alpha { get; set; }
        double HeadDiameter { get; set; }
        double SunkDepth { get; set; }
        int Tapping { get; set; }
        void AddLocation(GARRONOGeometryPoint point);
        int NbOfLocations { get; }
        GARRONOGeometryPoint get_Location(int index);
        GARRONOGeometryPoint[] Location { get; }
    }

    public interface IGREXConnector : IGREXObject
    {
        ePlaceOfAssembly PlaceOfAssembly { get; set; }
        void AddConnectedObject(IGREXMember member);
        int NbOfConnectedObjects { get; }
        IGREXMember get_ConnectedObject(int index);
    }
    public interface IGREXBolt : IGREXConnector
    {
        GARRONOCoordinateSystem CoordinateSystem { get; set; }
        string Material { get; set; }
        double Diameter { get; set; }
        double Length { get; set; }
        double DistanceOnX { get; set; }
        double DistanceOnY { get; set; }
        int NumberOnX { get; set; }
        int NumberOnY { get; set; }
    }
    public interface IGREXBoltPattern : IGREXBolt { string Norm { get; set; } string BoltSet { get; set; } }
    public interface IGREXAnchorPattern : IGREXBolt
    {
        string AnchorType { get; set; }
        string AnchorSet { get; set; }
        eOrientationType Orientation { get; set; }
        void AddLocation(GARRONOGeometryPoint point);
        void AddOrientationVector(GARRONOGeometryVector vector);
    }
    public interface IGREXWeld : IGREXConnector
    {
        string AdditionalData { get; set; }
        int FaceType { get; set; }
        int WeldType { get; set; }
        string WeldPreparation { get; set; }
        GARRONOGeometryPoint Point { get; set; }
        double Thickness { get; set; }
        void AddPoint(GARRONOGeometryPoint point);
    }

    public interface IGREXJoint : IGREXObject
    {
        string InternalName { get; set; }
        GREXParameters<string> StringParameter { get; }
        string get_StringParameter(string name);
        /// <summary>The version and the named values of the rule's parameters.</summary>
        int Version { get; set; }
        void AddParameter(string name, object value);
        int NbOfParameters { get; }
        string get_ParameterName(int index);
        object get_ParameterValue(int index);
        void AddLink(object member);
        int NbOfLinks { get; }
        object get_Link(int index);
    }
    public interface IGREXJoint2 : IGREXJoint { eApprovalStatus ApprovalStatus { get; set; } }
    public interface IGREXGrid : IGREXObject
    {
        void AddGridLineX(GARRONOGridLine line);
        int NbOfXGridLines { get; }
        int NbOfYGridLines { get; }
        GARRONOGridLine get_GridLineX(int index);
        GARRONOGridLine get_GridLineY(int index);
    }
    public interface IGREXGridLine : IGREXObject { GARRONOGeometryPoint Start { get; set; } GARRONOGeometryPoint End { get; set; } }
    public interface IGREXLevel : IGREXObject { double AltSup { get; set; } double AltInf { get; set; } int Index { get; set; } }
    public interface IGREXMaterial : IGREXObject
    {
        eMaterialType MaterialType { get; set; }
        double Density { get; set; }
        double Young { get; set; }
        double Poisson { get; set; }
        double Amort { get; set; }
        double Fck { get; set; }
        double Fyk { get; set; }
        double Fy { get; set; }
        double Fu { get; set; }
        double AngleDiff { get; set; }
        double ThermalCoef { get; set; }
    }
    public interface IGREXNode : IGREXObject
    {
        GARRONOGeometryPoint Origin { get; set; }
        void AddEffort(int loadCase, GARRONOEffort effort);
        void AddLink(object line);
        void AddNodeRelation(eNodeRelation relation);
    }

    public interface IGREXSection : IGREXObject, IGREXPoints
    {
        string Class { get; set; }
        string Standard { get; set; }
        eSectionFamily Family { get; set; }
        string InternalName { get; set; }
        double Portioning { get; set; }
        double Thickness { get; set; }
        GREXParameters<double> DoubleParameter { get; }
        double get_DoubleParameter(string name);
        void put_DoubleParameter(string name, double value);
        void put_IntParameter(string name, int value);
        int HasParameter(string name);
        int get_HasParameter(string name);
    }
    public interface IGREXSectionType : IGREXSection
    {
        eProfType Type { get; }
        int IsEqual(IGREXSectionType other, double tolerance);
        GARRONOGeometryVector getRefOffset(eReferenceAxis axis);
        GREXSectionValues SectionCalcValues { get; set; }
        GREXSectionValues SectionStaticValues { get; set; }
    }
    public interface IGREXSectionTypeC : IGREXSectionType { double B { get; set; } double E { get; set; } double H { get; set; } double H1 { get; set; } double H2 { get; set; } double R { get; set; } double Tf { get; set; } double Tw { get; set; } }
    public interface IGREXSectionTypeCEx : IGREXSectionType { double B { get; set; } double B1 { get; set; } double E { get; set; } double H { get; set; } double H1 { get; set; } double H2 { get; set; } double H3 { get; set; } double R1 { get; set; } double R2 { get; set; } double R3 { get; set; } double Tf { get; set; } double Tw { get; set; } }
    public interface IGREXSectionTypeF : IGREXSectionType { double B { get; set; } double H { get; set; } }
    public interface IGREXSectionTypeH : IGREXSectionType { double B { get; set; } double H { get; set; } double R1 { get; set; } double R2 { get; set; } double S { get; set; } }
    public interface IGREXSectionTypeI : IGREXSectionType { double B { get; set; } double H { get; set; } double H3 { get; set; } double R1 { get; set; } double R2 { get; set; } double Tf { get; set; } double Tw { get; set; } double W1 { get; set; } double W2 { get; set; } double W3 { get; set; } }
    public interface IGREXSectionTypeIAsym : IGREXSectionType { double B1 { get; set; } double B2 { get; set; } double E { get; set; } double H { get; set; } double Tf1 { get; set; } double Tf2 { get; set; } double Tw { get; set; } }
    public interface IGREXSectionTypeLA : IGREXSectionType { double B { get; set; } double H { get; set; } double H1 { get; set; } double H2 { get; set; } double R { get; set; } double Tf { get; set; } double Tw { get; set; } double eX { get; set; } double eY { get; set; } }
    public interface IGREXSectionTypeLZ : IGREXSectionType { double Bf1 { get; set; } double Bf2 { get; set; } double Dy { get; set; } double H { get; set; } double R { get; set; } double Tf { get; set; } }
    public interface IGREXSectionTypeR : IGREXSectionType { double D { get; set; } double T { get; set; } }
    public interface IGREXSectionTypeS : IGREXSectionType { double H { get; set; } }
    public interface IGREXSectionTypeT : IGREXSectionType { double B { get; set; } double E { get; set; } double H { get; set; } double H3 { get; set; } double R1 { get; set; } double R2 { get; set; } double Tf { get; set; } double Tw { get; set; } }
    public interface IGREXSectionTypeU : IGREXSectionType { double B { get; set; } double E { get; set; } double H { get; set; } double H3 { get; set; } double H4 { get; set; } double R1 { get; set; } double R2 { get; set; } double Tf { get; set; } double Tw { get; set; } double W1 { get; set; } }
    public interface IGREXSectionTypeW : IGREXSectionType { double B { get; set; } double H { get; set; } double R1 { get; set; } double R2 { get; set; } double R3 { get; set; } double Tf { get; set; } double Tw { get; set; } double W1 { get; set; } double W2 { get; set; } double W3 { get; set; } double eY { get; set; } double eZ { get; set; } }

    public interface IGREXModel
    {
        /// <summary>The objects of the model, in the order they were added (an object[]).</summary>
        Array Objects { get; }
        void AddObject(object item);
        object GetObjectFromId(int id);
        int GenerateNextID();
        int Seed { get; set; }
        string ProjectName { get; set; }
        string Number { get; set; }
        string BuildingLocation { get; set; }
        string ConstructionDate { get; set; }
        string ProjectStatus { get; set; }
        void SetPrefix(eApplicationPrefix prefix);
        void AddExternalReference(string fileName, string kind, ref string referenceName);
        void SaveToFile(string fileName);
        void LoadFromFile(string fileName);
    }

    // Coclass interfaces and their classes.
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000001"), CoClass(typeof(GARRONOModelClass))] public interface GARRONOModel : IGREXModel { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000002"), CoClass(typeof(GARRONOBeamClass))] public interface GARRONOBeam : IGREXBeam { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000003"), CoClass(typeof(GARRONOColumnClass))] public interface GARRONOColumn : IGREXColumn { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000004"), CoClass(typeof(GARRONOPolyBeamClass))] public interface GARRONOPolyBeam : IGREXPolyBeam { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000005"), CoClass(typeof(GARRONOPlateClass))] public interface GARRONOPlate : IGREXPlate { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000006"), CoClass(typeof(GARRONOFoldedPlateClass))] public interface GARRONOFoldedPlate : GARRONOPlate
    {
        void AddFold(GARRONOPlateFold fold);
        int NbOfFolds { get; }
        GARRONOPlateFold get_Fold(int index);
        int MainFoldID { get; set; }
    }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000007"), CoClass(typeof(GARRONOPlateFoldClass))] public interface GARRONOPlateFold : GARRONOPlate
    {
        void AddFoldRelation(GARRONOPlateFoldRelation relation);
        int NbOfFoldRelations { get; }
        GARRONOPlateFoldRelation get_FoldRelation(int index);
    }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000008"), CoClass(typeof(GARRONOPlateFoldRelationClass))] public interface GARRONOPlateFoldRelation : IGREXObject
    {
        GARRONOPlateFold Fold1 { get; set; }
        double Radius { get; set; }
        GARRONOGeometryPoint StartPoint { get; set; }
    }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000009"), CoClass(typeof(GARRONOSlabClass))] public interface GARRONOSlab : IGREXSlab { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-00000000000A"), CoClass(typeof(GARRONOWallClass))] public interface GARRONOWall : IGREXWall { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-00000000000B"), CoClass(typeof(GARRONOFootingIClass))] public interface GARRONOFootingI : IGREXFootingI { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-00000000000C"), CoClass(typeof(GARRONOFootingCClass))] public interface GARRONOFootingC : IGREXFootingC { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-00000000000D"), CoClass(typeof(GARRONOSpecialPartClass))] public interface GARRONOSpecialPart : IGREXMember, IGREXExternalReferenceLink { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-00000000000E"), CoClass(typeof(GARRONOContourClass))] public interface GARRONOContour : IGREXCutOut, IGREXPoints
    {
        int HasZclip1 { get; set; }
        int HasZclip2 { get; set; }
        double Zclip1Distance { get; set; }
        double Zclip2Distance { get; set; }
        GARRONOGeometryVector Zclip1Normal { get; set; }
        GARRONOGeometryVector Zclip2Normal { get; set; }
    }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-00000000000F"), CoClass(typeof(GARRONOCopeClass))] public interface GARRONOCope : IGREXCutOut { double Radius { get; set; } }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000010"), CoClass(typeof(GARRONOCuttingPlaneClass))] public interface GARRONOCuttingPlane : IGREXCutOut { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000011"), CoClass(typeof(GARRONOHoleClass))] public interface GARRONOHole : IGREXHole { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000012"), CoClass(typeof(GARRONOBoltPatternClass))] public interface GARRONOBoltPattern : IGREXBoltPattern { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000013"), CoClass(typeof(GARRONOAnchorPatternClass))] public interface GARRONOAnchorPattern : IGREXAnchorPattern { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000014"), CoClass(typeof(GARRONOWeldClass))] public interface GARRONOWeld : IGREXWeld { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000015"), CoClass(typeof(GARRONOJointClass))] public interface GARRONOJoint : IGREXJoint2 { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000016"), CoClass(typeof(GARRONOGridClass))] public interface GARRONOGrid : IGREXGrid { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000017"), CoClass(typeof(GARRONOGridLineClass))] public interface GARRONOGridLine : IGREXGridLine { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000018"), CoClass(typeof(GARRONOLevelClass))] public interface GARRONOLevel : IGREXLevel { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000019"), CoClass(typeof(GARRONOMaterialClass))] public interface GARRONOMaterial : IGREXMaterial { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-00000000001A"), CoClass(typeof(GARRONONodeClass))] public interface GARRONONode : IGREXNode { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-00000000001B"), CoClass(typeof(GARRONOEffortClass))] public interface GARRONOEffort
    {
        object Link { get; set; }
        string LoadCase { get; set; }
        int LoadCaseNumber { get; set; }
        GARRONOGeometryTorsor Torsor { get; set; }
    }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-00000000001C"), CoClass(typeof(GARRONOLoadClass))] public interface GARRONOLoad : IGREXObject, IGREXPoints
    {
        string LoadCase { get; set; }
        eLoadNature LoadNature { get; set; }
        eLoadOrientation LoadOrientation { get; set; }
        void AddTorsor(GARRONOGeometryTorsor torsor);
        int NbOfTorsors { get; }
        GARRONOGeometryTorsor get_Torsor(int index);
    }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-00000000001D"), CoClass(typeof(GARRONOSectionClass))] public interface GARRONOSection : IGREXSection { }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-00000000001E"), CoClass(typeof(GARRONOCoordinateSystemClass))] public interface GARRONOCoordinateSystem
    {
        GARRONOGeometryPoint Origin { get; set; }
        GARRONOGeometryVector Xaxis { get; set; }
        GARRONOGeometryVector Yaxis { get; set; }
    }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-00000000001F"), CoClass(typeof(GARRONOGeometryPointClass))] public interface GARRONOGeometryPoint { double X { get; set; } double Y { get; set; } double Z { get; set; } }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000020"), CoClass(typeof(GARRONOGeometryVectorClass))] public interface GARRONOGeometryVector { double X { get; set; } double Y { get; set; } double Z { get; set; } }
    [ComImport, Guid("6A0C5E01-0000-4000-8000-000000000021"), CoClass(typeof(GARRONOGeometryTorsorClass))] public interface GARRONOGeometryTorsor
    {
        double Fx { get; set; }
        double Fy { get; set; }
        double Fz { get; set; }
        double Mx { get; set; }
        double My { get; set; }
        double Mz { get; set; }
    }

    public class GARRONOBeamClass : GREXItem, GARRONOBeam, IGREXObject4 { }
    public class GARRONOColumnClass : GREXItem, GARRONOColumn, IGREXObject4 { }
    public class GARRONOPolyBeamClass : GREXItem, GARRONOPolyBeam, IGREXObject4 { }
    public class GARRONOPlateClass : GREXItem, GARRONOPlate { }
    public class GARRONOFoldedPlateClass : GREXItem, GARRONOFoldedPlate { }
    public class GARRONOPlateFoldClass : GREXItem, GARRONOPlateFold { }
    public class GARRONOPlateFoldRelationClass : GREXItem, GARRONOPlateFoldRelation { }
    public class GARRONOSlabClass : GREXItem, GARRONOSlab { }
    public class GARRONOWallClass : GREXItem, GARRONOWall { }
    public class GARRONOFootingIClass : GREXItem, GARRONOFootingI { }
    public class GARRONOFootingCClass : GREXItem, GARRONOFootingC { }
    public class GARRONOSpecialPartClass : GREXItem, GARRONOSpecialPart { }
    public class GARRONOContourClass : GREXItem, GARRONOContour { }
    public class GARRONOCopeClass : GREXItem, GARRONOCope { }
    public class GARRONOCuttingPlaneClass : GREXItem, GARRONOCuttingPlane { }
    public class GARRONOHoleClass : GREXItem, GARRONOHole { }
    public class GARRONOWeldClass : GREXItem, GARRONOWeld { }
    public class GARRONOJointClass : GREXItem, GARRONOJoint { }
    public class GARRONOGridClass : GREXItem, GARRONOGrid { }
    public class GARRONOGridLineClass : GREXItem, GARRONOGridLine { }
    public class GARRONOLevelClass : GREXItem, GARRONOLevel { }
    public class GARRONOMaterialClass : GREXItem, GARRONOMaterial { }
    public class GARRONONodeClass : GREXItem, GARRONONode { }
    public class GARRONOEffortClass : GREXItem, GARRONOEffort { }
    public class GARRONOLoadClass : GREXItem, GARRONOLoad { }
    public class GARRONOSupportClass : GREXItem, IGREXObject, IGREXPoints { }
    public class GARRONOCoordinateSystemClass : GREXItem, GARRONOCoordinateSystem { }
    public class GARRONOGeometryPointClass : GREXItem, GARRONOGeometryPoint { }
    public class GARRONOGeometryVectorClass : GREXItem, GARRONOGeometryVector { }
    public class GARRONOGeometryTorsorClass : GREXItem, GARRONOGeometryTorsor { }

    /// <summary>Bolt and anchor patterns: their Material is the name of a grade, not a material object.</summary>
    public abstract class GREXBolt : GREXItem, IGREXBolt
    {
        string IGREXBolt.Material { get => Get<string>("Material") ?? ""; set => Set(value, "Material"); }
    }
    public class GARRONOBoltPatternClass : GREXBolt, GARRONOBoltPattern { }
    public class GARRONOAnchorPatternClass : GREXBolt, GARRONOAnchorPattern { }

    public enum eMaterialType
    {
        eOtherMaterial = 0, eMaterialSteel = 1, eMaterialConcrete = 2, eMaterialTimber = 3,
        eMT_Steel = eMaterialSteel, MaterialConcrete = eMaterialConcrete, eConcrete = eMaterialConcrete, kConcrete = eMaterialConcrete
    }
    public enum eSectionFamily
    {
        kGeneric_section_family = 0, eLibrary = 1, eUser = 2, eParametric = 3, ePSections = 4, eUPRofiles = 5, eSTDProfile = 6, GARRONO_Rectangle = 7,
        SectionFamilyUser = eUser, eGARRONOSection = eUser, eSectionFamilyPSDynamic = eUPRofiles
    }
    public enum eProfType { eProfTypeC, eProfTypeCEx, eProfTypeF, eProfTypeH, eProfTypeI, eProfTypeIAsym, eProfTypeLA, eProfTypeLZ, eProfTypeR, eProfTypeS, eProfTypeT, eProfTypeU, eProfTypeW }
    /// <summary>Rows and columns of the section box, in the order of the add-in's own reference axes.</summary>
    public enum eReferenceAxis
    {
        eUpperRow_LeftRef, eUpperRow_Center, eUpperRow_RightRef, eMiddleRow_LeftRef, eMiddleRow_Center, eMiddleRow_RightRef,
        eLowerRow_LeftRef, eLowerRow_Center, eLowerRow_RightRef, eContourCenter
    }
    public enum eHoleType
    {
        eNONE = 0, gHoleTypeRound = 1, eSLOTTED = 2, kHoleExtended = 3,
        eEXT_TWO_BOLT_SLIP, eEXT_ONE_BOLT_SLIP, eEXT_ONE_BOLT_CENTER, eEXT_ONE_BOLT_SIDE, eEXT_TWO_BOLT_FIX,
        gHoleTypeRoundRefHole, gHoleTypeSlotted, gHoleTypeSquare, gHoleTypeSquareRefHole, gHoleTypeCountersunk, gHoleTypeAngular,
        kHoleRound = gHoleTypeRound, kHoleSlot = eSLOTTED
    }
    public enum ePlaceOfAssembly
    {
        UNDEFINED = 0, pLocalShopAssembly = 1, pFieldAssembly = 2,
        WORKSHOP = pLocalShopAssembly, ePAWorkshopAssembly = pLocalShopAssembly, ePAShopAssembly = pFieldAssembly
    }
    public enum eOrientationType { eOTTypeA, eOTTypeB, eOTOrientA1, eOTOrientA2, eOTOrientB, eOTOrientDC, eOTOrientUser }
    public enum eApprovalStatus { unknown = -1, eAS_None = 0, eTrial = 1, eAS_Rejected = 2 }
    public enum eLoadNature
    {
        J3D_LNATURE_OTHER, J3D_LNATURE_SELFWEIGHT, J3D_LNATURE_DEAD, J3D_LNATURE_LIVE, J3D_LNATURE_WIND, J3D_LNATURE_SNOW,
        J3D_LNATURE_SEISMIC, J3D_LNATURE_TEMPERATURE, J3D_LNATURE_ACCIDENTAL, J3D_LNATURE_ROOF, J3D_LNATURE_DYNAMICTEMPORAL, J3D_LNATURE_COMBINATION
    }
    public enum eLoadOrientation { J3D_GLOBAL_LOAD_ORIENTATION, J3D_BEAM_ORIENTATION, J3D_HORIZONTAL_PROJECTION }
    public enum eNodeRelation { NR_Start, NR_End }
    public enum eApplicationPrefix { kApplicationAdvanceSteel }
}
