// Stand-in for the host CAD application's API: the application, which makes and keeps documents
// and raises the document events, and its restricted view for add-ins starting up.
using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.ApplicationServices
{
  public enum LanguageType
  {
    English_USA, German, Spanish, French, Italian, Chinese_Simplified, Chinese_Traditional,
    Japanese, Russian, Czech, Polish, Hungarian, Brazilian_Portuguese, English_GB,
    // the add-in also names US English this way
    English_US = English_USA
  }

  public class Application
  {
    private readonly IDictionary<string, string> _libraryPaths = new Dictionary<string, string>
    {
      { "Default", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Libraries") }
    };
    private Creation.Application _create;

    internal List<Document> OpenDocuments { get; } = new List<Document>();

    public LanguageType Language { get; set; } = LanguageType.English_USA;
    public string VersionNumber => "2025";
    public double ShortCurveTolerance => 1.0 / 256;
    public string FamilyTemplatePath { get; set; } = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Family Templates");
    public string SharedParametersFilename { get; set; } = string.Empty;
    public Creation.Application Create => _create ?? (_create = new Creation.Application());

    public IDictionary<string, string> GetLibraryPaths() => new Dictionary<string, string>(_libraryPaths);

    public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
    /// <summary>Raised when the host opens a document file; nothing opens files here.</summary>
    public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;

    private readonly Dictionary<string, DefinitionFile> _sharedParameterFiles = new Dictionary<string, DefinitionFile>();
    /// <summary>The shared parameter file named by <see cref="SharedParametersFilename"/>; null when it does not exist.</summary>
    public DefinitionFile OpenSharedParameterFile()
    {
      if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)) return null;
      if (!_sharedParameterFiles.TryGetValue(SharedParametersFilename, out var file))
        _sharedParameterFiles[SharedParametersFilename] = file = new DefinitionFile();
      return file;
    }

    /// <summary>
    /// A new project document holding what a template gives: project information, a phase, a
    /// basic wall type, two floor types, a wall foundation type, view family types for floor and
    /// structural plans, and a 3D view that is active. The template itself is not read.
    /// </summary>
    public Document NewProjectDocument(string templateFileName)
    {
      var doc = new Document(this, string.Empty, false);
      doc.AddElement(new ProjectInfo { Name = "Project Information" });
      doc.AddElement(new Phase { Name = "New Construction" });
      doc.AddElement(new WallType { Name = "Generic - 200mm" });
      doc.AddElement(new FloorType { Name = "Generic - 150mm" });
      doc.AddElement(new FloorType { Name = "Generic - 300mm" });
      doc.AddElement(new WallFoundationType { Name = "Bearing Footing - 900 x 300" });
      doc.AddElement(new ViewFamilyType { Name = "Floor Plan", ViewFamily = ViewFamily.FloorPlan });
      doc.AddElement(new ViewFamilyType { Name = "Structural Plan", ViewFamily = ViewFamily.StructuralPlan });
      doc.ActiveView = doc.AddElement(new View { Name = "{3D}", ViewType = ViewType.ThreeD });
      OpenDocuments.Add(doc);
      DocumentCreated?.Invoke(this, new DocumentCreatedEventArgs(doc));
      return doc;
    }

    /// <summary>A new family document from the template file, which must exist; a family file as template gives its category, material and extrusions.</summary>
    public Document NewFamilyDocument(string templateFileName)
    {
      if (string.IsNullOrEmpty(templateFileName) || !File.Exists(templateFileName))
        throw new Exceptions.ArgumentException("The family template does not exist.");
      var project = new Document(this, string.Empty, false);
      Family template = null;
      project.LoadFamily(templateFileName, out template);
      var doc = NewFamilyDocumentOf(Path.GetFileNameWithoutExtension(templateFileName), template?.FamilyCategory, template?.StructuralMaterialType ?? StructuralMaterialType.Undefined);
      FamilyFile.AddExtrusions(doc, templateFileName);
      return doc;
    }

    internal Document NewFamilyDocumentOf(string name, Category category, StructuralMaterialType materialType)
    {
      var doc = new Document(this, string.Empty, true);
      doc.OwnerFamily = doc.AddElement(new Family { Name = name, FamilyCategory = category, StructuralMaterialType = materialType });
      OpenDocuments.Add(doc);
      return doc;
    }
  }

  /// <summary>What an add-in sees of the application while it starts: settings and document events.</summary>
  public class ControlledApplication
  {
    private readonly Application _application;
    internal ControlledApplication(Application application) { _application = application; }

    public LanguageType Language => _application.Language;
    public string VersionNumber => _application.VersionNumber;
    public IDictionary<string, string> GetLibraryPaths() => _application.GetLibraryPaths();

    public event EventHandler<DocumentCreatedEventArgs> DocumentCreated
    {
      add => _application.DocumentCreated += value;
      remove => _application.DocumentCreated -= value;
    }
    public event EventHandler<DocumentOpenedEventArgs> DocumentOpened
    {
      add => _application.DocumentOpened += value;
      remove => _application.DocumentOpened -= value;
    }
  }
}

namespace Autodesk.Revit.DB.Events
{
  public class DocumentCreatedEventArgs : EventArgs
  {
    internal DocumentCreatedEventArgs(Document document) { Document = document; }
    public Document Document { get; }
  }

  public class DocumentOpenedEventArgs : EventArgs
  {
    internal DocumentOpenedEventArgs(Document document) { Document = document; }
    public Document Document { get; }
  }
}
