// Stand-in for the host CAD application's API: the application, which makes and keeps documents.
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
  public enum LanguageType { Unknown, English_USA, German, Spanish, French, Italian, Dutch, Chinese_Simplified, Chinese_Traditional, Japanese, Korean, Russian, Czech, Polish, Hungarian, Brazilian_Portuguese, English_GB }

  public class Application
  {
    internal List<Document> OpenDocuments { get; } = new List<Document>();

    public LanguageType Language { get; set; } = LanguageType.English_USA;

    /// <summary>A new, empty project document; the template is not read.</summary>
    public Document NewProjectDocument(string templateFileName)
    {
      var doc = new Document(this, string.Empty);
      OpenDocuments.Add(doc);
      return doc;
    }
  }
}
