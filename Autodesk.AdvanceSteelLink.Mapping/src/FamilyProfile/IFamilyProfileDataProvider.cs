/*
 * Contract for anything that supplies a FamilyProfileData, such as RevitColumnProfileData.
 */
namespace Autodesk.AdvanceSteelLink.Mapping.FamilyProfile
{
  public interface IFamilyProfileDataProvider
  {
    FamilyProfileData GetProfileData();
  }
}
