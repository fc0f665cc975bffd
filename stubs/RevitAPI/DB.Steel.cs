// Stand-in for the host CAD application's API: the steel fabrication data that an element may
// carry, which ties it by a unique id to an object of the steel-detailing application.
using System;
using System.Linq;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("AdvanceSteel")]

namespace Autodesk.Revit.DB.Steel
{
  public class SteelElementProperties
  {
    private SteelElementProperties(Guid uniqueId) { UniqueID = uniqueId; }
    public Guid UniqueID { get; }

    /// <summary>The fabrication data of the element, or null when it has none.</summary>
    public static SteelElementProperties GetSteelElementProperties(Element element) => element?.SteelProperties;

    /// <summary>Gives each element that has none its fabrication data, under a new unique id.</summary>
    public static void AddFabricationInformationForRevitElements(Document document, System.Collections.Generic.ICollection<ElementId> elementIds)
    {
      foreach (var element in elementIds.Select(document.GetElement).Where(e => e != null && e.SteelProperties == null))
      {
        element.SteelProperties = new SteelElementProperties(Guid.NewGuid());
        Fabricated[element.SteelProperties.UniqueID] = element;
      }
    }

    /// <summary>The elements given fabrication data here, by unique id: the steel application makes their objects.</summary>
    internal static readonly System.Collections.Generic.Dictionary<Guid, Element> Fabricated = new System.Collections.Generic.Dictionary<Guid, Element>();

    /// <summary>The element the host keeps for a stand-alone steel object (plate, bolts, anchors, weld), tied to it.</summary>
    internal static Element AddSteelElement(Document document, BuiltInCategory category, string name, Guid uniqueId)
    {
      var element = document.AddElement(new Element { Name = name, Category = document.Settings.Categories.get_Item(category) });
      element.SteelProperties = new SteelElementProperties(uniqueId);
      return element;
    }

    /// <summary>Ties the element to the steel object of that unique id.</summary>
    public static bool AddToElement(Element element, Guid uniqueId, bool replaceExisting)
    {
      if (element == null || (element.SteelProperties != null && !replaceExisting)) return false;
      element.SteelProperties = new SteelElementProperties(uniqueId);
      return true;
    }

    public static Guid GetFabricationUniqueID(Document document, Reference reference) =>
      document.GetElement(reference)?.SteelProperties?.UniqueID ?? Guid.Empty;

    /// <summary>The element tied to the steel object of that unique id, or null.</summary>
    public static Reference GetReference(Document document, Guid uniqueId)
    {
      var element = document.Elements.FirstOrDefault(e => e.SteelProperties != null && e.SteelProperties.UniqueID == uniqueId);
      return element == null ? null : new Reference(element);
    }

    /// <summary>The steel application's name for the material: its name in the document.</summary>
    public static string GetExternalMaterial(Document document, ElementId materialId) => (document.GetElement(materialId) as Material)?.Name ?? string.Empty;
  }

  /// <summary>Tells whether the steel model has background tasks running on a document.</summary>
  public interface ISteelModelCallback
  {
    bool IsAnyTaskInProgress(Document document);
  }

  /// <summary>Holds the steel model's callback; no steel model runs tasks here, so there is none.</summary>
  public class SteelModelManager
  {
    private static readonly SteelModelManager Instance = new SteelModelManager();
    public static SteelModelManager GetInstance() => Instance;
    public ISteelModelCallback GetModelCallback() => null;
  }
}
