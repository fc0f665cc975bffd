// Stand-in for the host CAD application's API: the steel fabrication data that an element may carry.
namespace Autodesk.Revit.DB.Steel
{
  public class SteelElementProperties
  {
    /// <summary>The fabrication data of the element, or null when it has none.</summary>
    public static SteelElementProperties GetSteelElementProperties(FamilyInstance element) => element?.SteelProperties;
  }
}
