// Stand-in for the host CAD application's API: the user interface side of the application and
// of its active document.
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
  public class UIApplication
  {
    public UIApplication(ApplicationServices.Application application) { Application = application; }
    public ApplicationServices.Application Application { get; }

    /// <summary>The most recently opened project document.</summary>
    public UIDocument ActiveUIDocument
    {
      get
      {
        var doc = Application.OpenDocuments.LastOrDefault();
        return doc == null ? null : new UIDocument(doc);
      }
    }
  }

  public class UIDocument
  {
    public UIDocument(Document document) { Document = document; }
    public Document Document { get; }
  }
}
