/*
 * Read-only placement values for a family profile; RevitColumnProfileData reads IsMirror and Angle
 * from it to set mirroring and rotation.
 */
namespace Autodesk.AdvanceSteelLink.Mapping.FamilyProfile
{
  public interface IFamilyProfileInfo
  {
    bool IsMirror { get; }
    bool IsOldFamily { get; }
    bool HasRecord { get; }
    double Angle { get; }
    double OffsetYCenterOrigin { get; }
    double OffsetZCenterOrigin { get; }
  }
}
