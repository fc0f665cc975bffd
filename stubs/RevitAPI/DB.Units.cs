// Stand-in for the host CAD application's API: unit and spec identifiers, conversions between
// them and the internal units (feet, radians and their products), and the document's units.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
  /// <summary>
  /// Units are ForgeTypeIds compared by their id string. UnitUtils converts into internal units by
  /// multiplying by each unit's registered factor, and out of them by dividing by it.
  /// </summary>
  public class ForgeTypeId : IEquatable<ForgeTypeId>
  {
    public ForgeTypeId(string typeId) { TypeId = typeId; }
    public string TypeId { get; }
    public bool Equals(ForgeTypeId other) => other != null && other.TypeId == TypeId;
    public override bool Equals(object obj) => Equals(obj as ForgeTypeId);
    public override int GetHashCode() => TypeId?.GetHashCode() ?? 0;
    public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
    public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    public override string ToString() => TypeId;
  }

  /// <summary>Each unit with the number of internal units it holds.</summary>
  public static class UnitTypeId
  {
    internal static readonly Dictionary<ForgeTypeId, double> ToInternal = new Dictionary<ForgeTypeId, double>();
    private static ForgeTypeId Unit(string name, double toInternal)
    {
      var unit = new ForgeTypeId("autodesk.unit.unit:" + name);
      ToInternal[unit] = toInternal;
      return unit;
    }
    private const double Foot = 0.3048;

    public static ForgeTypeId Feet { get; } = Unit("feet", 1);
    public static ForgeTypeId FeetFractionalInches { get; } = Unit("feetFractionalInches", 1);
    public static ForgeTypeId Inches { get; } = Unit("inches", 1 / 12.0);
    public static ForgeTypeId FractionalInches { get; } = Unit("fractionalInches", 1 / 12.0);
    public static ForgeTypeId Meters { get; } = Unit("meters", 1 / Foot);
    public static ForgeTypeId MetersCentimeters { get; } = Unit("metersCentimeters", 1 / Foot);
    public static ForgeTypeId Decimeters { get; } = Unit("decimeters", 0.1 / Foot);
    public static ForgeTypeId Centimeters { get; } = Unit("centimeters", 0.01 / Foot);
    public static ForgeTypeId Millimeters { get; } = Unit("millimeters", 0.001 / Foot);
    public static ForgeTypeId SquareMillimeters { get; } = Unit("squareMillimeters", Math.Pow(0.001 / Foot, 2));
    public static ForgeTypeId CubicMillimeters { get; } = Unit("cubicMillimeters", Math.Pow(0.001 / Foot, 3));
    public static ForgeTypeId MillimetersToTheFourthPower { get; } = Unit("millimetersToTheFourthPower", Math.Pow(0.001 / Foot, 4));
    public static ForgeTypeId SquareMetersPerMeter { get; } = Unit("squareMetersPerMeter", 1 / Foot);
    // internal force is kg ft / s2, so a force per length is kg / s2
    public static ForgeTypeId KilogramsForcePerMeter { get; } = Unit("kilogramsForcePerMeter", 9.80665);
    public static ForgeTypeId Radians { get; } = Unit("radians", 1);
    public static ForgeTypeId Degrees { get; } = Unit("degrees", Math.PI / 180);
  }

  public static class SpecTypeId
  {
    public static ForgeTypeId Length { get; } = new ForgeTypeId("autodesk.spec.aec:length");
    public static ForgeTypeId Angle { get; } = new ForgeTypeId("autodesk.spec.aec:angle");
    public static ForgeTypeId Number { get; } = new ForgeTypeId("autodesk.spec:number");
  }

  public static class GroupTypeId
  {
    public static ForgeTypeId Structural { get; } = new ForgeTypeId("autodesk.parameter.group:structural");
    public static ForgeTypeId IdentityData { get; } = new ForgeTypeId("autodesk.parameter.group:identityData");
  }

  public static class UnitUtils
  {
    /// <summary>
    /// A null unit, or one with no registered factor, converts with factor 1 in this stub, unlike
    /// the host, which converts every unit it defines and throws for a null or invalid one.
    /// </summary>
    private static double Factor(ForgeTypeId unit) => unit != null && UnitTypeId.ToInternal.TryGetValue(unit, out double f) ? f : 1;

    public static double ConvertToInternalUnits(double value, ForgeTypeId unitTypeId) => value * Factor(unitTypeId);
    public static double ConvertFromInternalUnits(double value, ForgeTypeId unitTypeId) => value / Factor(unitTypeId);
    public static double Convert(double value, ForgeTypeId currentUnitTypeId, ForgeTypeId desiredUnitTypeId) =>
      value * Factor(currentUnitTypeId) / Factor(desiredUnitTypeId);
  }

  public enum DisplayUnit { IMPERIAL, METRIC }

  public class FormatOptions
  {
    private readonly ForgeTypeId _unitTypeId;
    public FormatOptions(ForgeTypeId unitTypeId) { _unitTypeId = unitTypeId; }
    public ForgeTypeId GetUnitTypeId() => _unitTypeId;
  }

  /// <summary>The units a document shows its values in: millimeters and degrees, as a metric template gives.</summary>
  public class Units
  {
    public FormatOptions GetFormatOptions(ForgeTypeId specTypeId) =>
      new FormatOptions(specTypeId == SpecTypeId.Angle ? UnitTypeId.Degrees : UnitTypeId.Millimeters);
  }

  public static class UnitFormatUtils
  {
    /// <summary>The internal value shown in the document's unit for the spec.</summary>
    public static string Format(Units units, ForgeTypeId specTypeId, double value, bool forEditing) =>
      UnitUtils.ConvertFromInternalUnits(value, units.GetFormatOptions(specTypeId).GetUnitTypeId()).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
  }
}
