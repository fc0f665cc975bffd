/*
 * Checks how profile data is read from placed steel members. Each test makes a project document
 * with a level and a one-type section family, then places a beam or column and sets its
 * parameters. It reads FamilyProfileData through RevitBeamProfileData or RevitColumnProfileData,
 * given a ProfileInfo whose settings choose mirroring, record presence and section angle. The last
 * two constructor flags are false, except in one case where the last flag is set and the
 * extensions drop to zero.
 */
using System;
using System.IO;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Xunit;

public class MappingTests
{
    /// <summary>
    /// A settable IFamilyProfileInfo; a fresh instance has no mirror, no angle, zero offsets and a
    /// record present, so each test changes only the setting it examines.
    /// </summary>
    class ProfileInfo : IFamilyProfileInfo
    {
        public bool IsMirror { get; set; }
        public bool IsOldFamily { get; set; }
        /// <summary>
        /// Defaults to true; the no-record case sets it false and sees the Y offset of 0.1 read
        /// back as -0.1.
        /// </summary>
        public bool HasRecord { get; set; } = true;
        public double Angle { get; set; }
        public double OffsetYCenterOrigin { get; set; }
        public double OffsetZCenterOrigin { get; set; }
    }

    // A project document with a level at the given elevation and a steel section family of one type.
    internal static Document NewDocument(double elevation, out Level level, out FamilySymbol symbol)
    {
        Document doc = new Application().NewProjectDocument(string.Empty);
        level = Level.Create(doc, elevation);
        symbol = LoadSection(doc, "Steel");
        return doc;
    }

    /// <summary>
    /// Writes a family description as XML text to a temporary .rfa file and loads its HEA200 type
    /// under the family name "HEA-" plus the material, for example "HEA-Steel". The file is deleted
    /// after the load, so only the loaded symbol is kept.
    /// </summary>
    internal static FamilySymbol LoadSection(Document doc, string material)
    {
        string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".rfa");
        File.WriteAllText(file, "<Family Name='HEA-" + material + "' MaterialType='" + material + "'><Type Name='HEA200'/></Family>");
        doc.LoadFamilySymbol(file, "HEA200", out FamilySymbol symbol);
        File.Delete(file);
        return symbol;
    }

    /// <summary>
    /// Compares in the document's own units with a 1e-6 tolerance, unlike ImportTests, which
    /// converts meters to feet first.
    /// </summary>
    static void AssertPoint(double x, double y, double z, XYZ p)
    {
        Assert.True(p.IsAlmostEqualTo(new XYZ(x, y, z), 1e-6), $"expected ({x}, {y}, {z}), got {p}");
    }

    /// <summary>
    /// A straight beam 20 long along X at height 10, with extensions 0.5 and 0.25, uniform left/top
    /// justification and offsets 0.1 on Y and 0.2 on Z; the beam tests read each of these values
    /// back.
    /// </summary>
    static FamilyInstance NewBeam(Document doc, Level level, FamilySymbol symbol)
    {
        FamilyInstance beam = doc.Create.NewFamilyInstance(Line.CreateBound(new XYZ(0, 0, 10), new XYZ(20, 0, 10)), symbol, level, StructuralType.Beam);
        beam.get_Parameter(BuiltInParameter.START_EXTENSION).Set(0.5);
        beam.get_Parameter(BuiltInParameter.END_EXTENSION).Set(0.25);
        beam.get_Parameter(BuiltInParameter.YZ_JUSTIFICATION).Set((int)YZJustificationOption.Uniform);
        beam.get_Parameter(BuiltInParameter.Y_JUSTIFICATION).Set((int)YJustification.Left);
        beam.get_Parameter(BuiltInParameter.Z_JUSTIFICATION).Set((int)ZJustification.Top);
        beam.get_Parameter(BuiltInParameter.Y_OFFSET_VALUE).Set(0.1);
        beam.get_Parameter(BuiltInParameter.Z_OFFSET_VALUE).Set(0.2);
        return beam;
    }

    [Fact]
    public void BeamProfileTakesItsEndsExtensionsAndJustificationFromThePlacedBeam()
    {
        Document doc = NewDocument(10, out Level level, out FamilySymbol symbol);
        FamilyInstance beam = NewBeam(doc, level, symbol);

        FamilyProfileData data = new RevitBeamProfileData(beam, doc, new ProfileInfo(), false, false).GetProfileData();

        AssertPoint(0, 0, 10, data.StartPoint);
        AssertPoint(20, 0, 10, data.EndPoint);
        Assert.Null(data.MidPoint);
        // Extensions come back negated: 0.5 becomes -0.5 and 0.25 becomes -0.25, while the left
        // and top justification gives the top-left reference axis.
        Assert.Equal(-0.5, data.StartExtension);
        Assert.Equal(-0.25, data.EndExtension);
        Assert.Equal(GeomRefAxis.eTopLeft, data.ReferenceAxis);
        Assert.Equal(0.1, data.OffsetOnY);
        Assert.Equal(0.2, data.OffsetOnZ);
        Assert.False(data.IsMirrored);
        AssertPoint(0, 0, 1, data.Normal);

        // cutbacks ignored: no extensions
        data = new RevitBeamProfileData(beam, doc, new ProfileInfo(), false, true).GetProfileData();
        Assert.Equal(0, data.StartExtension);
    }

    [Fact]
    public void BeamProfileOfAMirroredOrTurnedSectionMovesItsReferenceAxisAndOffsets()
    {
        Document doc = NewDocument(10, out Level level, out FamilySymbol symbol);
        FamilyInstance beam = NewBeam(doc, level, symbol);

        FamilyProfileData mirrored = new RevitBeamProfileData(beam, doc, new ProfileInfo { IsMirror = true }, false, false).GetProfileData();
        Assert.True(mirrored.IsMirrored);
        // Mirroring flips the sign of the Z offset, so 0.2 becomes -0.2, while the Y offset is
        // checked only in the no-record case.
        Assert.Equal(-0.2, mirrored.OffsetOnZ);

        FamilyProfileData noRecord = new RevitBeamProfileData(beam, doc, new ProfileInfo { HasRecord = false }, false, false).GetProfileData();
        Assert.Equal(-0.1, noRecord.OffsetOnY);

        // a section turned by 90 degrees: top left becomes bottom right and the normal turns about the axis
        FamilyProfileData turned = new RevitBeamProfileData(beam, doc, new ProfileInfo { Angle = 90 }, false, false).GetProfileData();
        Assert.Equal(GeomRefAxis.eBottomRight, turned.ReferenceAxis);
        // An angle of 90 given in degrees is read as -π/2 radians for a beam; the column case
        // reads the same 90 as 3π/2, the same turn counted the other way round.
        Assert.Equal(-Math.PI / 2, turned.Angle, 9);
        AssertPoint(0, -1, 0, turned.Normal);
    }

    [Fact]
    public void CurvedBeamProfileKeepsTheMiddleOfItsArc()
    {
        Document doc = NewDocument(0, out Level level, out FamilySymbol symbol);
        // The arc runs from the origin to (10, 0, 0) through (5, 5, 0); the profile keeps that
        // point as its middle and keeps Z as its normal.
        Arc arc = Arc.Create(new XYZ(0, 0, 0), new XYZ(10, 0, 0), new XYZ(5, 5, 0));
        FamilyInstance beam = doc.Create.NewFamilyInstance(arc, symbol, level, StructuralType.Beam);

        FamilyProfileData data = new RevitBeamProfileData(beam, doc, new ProfileInfo(), false, false).GetProfileData();

        AssertPoint(5, 5, 0, data.MidPoint);
        AssertPoint(10, 0, 0, data.EndPoint);
        AssertPoint(0, 0, 1, data.Normal);
    }

    [Fact]
    public void ColumnProfileStandsBetweenItsLevelsTurnedByTheSectionAngle()
    {
        Document doc = NewDocument(10, out Level level, out FamilySymbol symbol);
        FamilyInstance column = doc.Create.NewFamilyInstance(new XYZ(3, 4, 10), symbol, level, StructuralType.Column);

        // A column placed at (3, 4, 10) on the level at 10 ends 10 higher, at (3, 4, 20).
        FamilyProfileData data = new RevitColumnProfileData(column, doc, new ProfileInfo { Angle = 90 }, false, false).GetProfileData();

        AssertPoint(3, 4, 10, data.StartPoint);
        AssertPoint(3, 4, 20, data.EndPoint);
        Assert.Equal(3 * Math.PI / 2, data.Angle, 9);
        AssertPoint(0, 1, 0, data.Normal);
        Assert.False(data.IsMirrored);

        // a beam is not a column: nothing is read
        FamilyInstance beam = NewBeam(doc, level, symbol);
        Assert.True(new RevitColumnProfileData(beam, doc, new ProfileInfo(), false, false).GetProfileData().EndPoint.IsZeroLength());
    }

    [Fact]
    public void SlantedColumnProfileFollowsItsCurveAndExtensions()
    {
        Document doc = NewDocument(0, out Level level, out FamilySymbol symbol);
        FamilyInstance column = doc.Create.NewFamilyInstance(new XYZ(0, 0, 0), symbol, level, StructuralType.Column);
        // Once the column is slanted and its curve runs from the origin to (4, 0, 12), the profile
        // follows that curve. Its base and top extensions come back with their sign kept, unlike
        // the beam's, which are negated.
        column.get_Parameter(BuiltInParameter.SLANTED_COLUMN_TYPE_PARAM).Set((int)Autodesk.AdvanceSteelLink.Synchronization.Slanted.SlantedVertical);
        ((LocationCurve)column.Location).Curve = Line.CreateBound(new XYZ(0, 0, 0), new XYZ(4, 0, 12));
        column.get_Parameter(BuiltInParameter.SLANTED_COLUMN_BASE_EXTENSION).Set(0.3);
        column.get_Parameter(BuiltInParameter.SLANTED_COLUMN_TOP_EXTENSION).Set(0.4);

        FamilyProfileData data = new RevitColumnProfileData(column, doc, new ProfileInfo(), false, false).GetProfileData();

        AssertPoint(0, 0, 0, data.StartPoint);
        AssertPoint(4, 0, 12, data.EndPoint);
        Assert.Equal(0.3, data.StartExtension);
        Assert.Equal(0.4, data.EndExtension);
    }
}
