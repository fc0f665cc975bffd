// Stand-in for the host CAD application's API: the user interface side of the application, of
// its active document and of add-ins (commands, ribbon buttons, the idle event). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Events;

namespace Autodesk.Revit.UI
{
  public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

  public interface IExternalCommand
  {
    Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
  }

  public interface IExternalApplication
  {
    Result OnStartup(UIControlledApplication application);
    Result OnShutdown(UIControlledApplication application);
  }

  public class ExternalCommandData
  {
    public ExternalCommandData(UIApplication application) { Application = application; }
    public UIApplication Application { get; }
  }

  public class UIApplication
  {
    private static readonly Dictionary<ApplicationServices.Application, EventHandler<IdlingEventArgs>> IdlingHandlers =
      new Dictionary<ApplicationServices.Application, EventHandler<IdlingEventArgs>>();

    public UIApplication(ApplicationServices.Application application) { Application = application; }
    public ApplicationServices.Application Application { get; }
    public IntPtr MainWindowHandle => IntPtr.Zero;

    /// <summary>The most recently opened project document.</summary>
    public UIDocument ActiveUIDocument
    {
      get
      {
        var doc = Application.OpenDocuments.LastOrDefault(d => !d.IsFamilyDocument);
        return doc == null ? null : new UIDocument(doc);
      }
    }

    /// <summary>Raised whenever the application is idle; every view of the same application shares it.</summary>
    public event EventHandler<IdlingEventArgs> Idling
    {
      add { IdlingHandlers.TryGetValue(Application, out var h); IdlingHandlers[Application] = h + value; }
      remove { if (IdlingHandlers.TryGetValue(Application, out var h)) IdlingHandlers[Application] = h - value; }
    }

    /// <summary>The host's part: the application is idle.</summary>
    public void RaiseIdling()
    {
      if (IdlingHandlers.TryGetValue(Application, out var h)) h?.Invoke(this, new IdlingEventArgs());
    }
  }

  public class UIDocument
  {
    public UIDocument(Document document) { Document = document; }
    public Document Document { get; }
    public Selection.Selection Selection { get; } = new Selection.Selection();
    /// <summary>Zooms to the elements; nothing is drawn here.</summary>
    public void ShowElements(ICollection<ElementId> elementIds) { }
  }

  /// <summary>What an add-in sees of the application while it starts: its ribbon panels and the controlled application.</summary>
  public class UIControlledApplication
  {
    private readonly List<RibbonPanel> _panels = new List<RibbonPanel>();

    public UIControlledApplication(ApplicationServices.Application application)
    {
      ControlledApplication = new ApplicationServices.ControlledApplication(application);
    }
    public ApplicationServices.ControlledApplication ControlledApplication { get; }

    public RibbonPanel CreateRibbonPanel(string panelName)
    {
      var panel = new RibbonPanel(panelName);
      _panels.Add(panel);
      return panel;
    }
    public List<RibbonPanel> GetRibbonPanels() => _panels.ToList();
  }

  public class RibbonPanel
  {
    private readonly List<RibbonItem> _items = new List<RibbonItem>();
    internal RibbonPanel(string name) { Name = name; }
    public string Name { get; }

    /// <summary>A button for the data; push buttons are the only items made here.</summary>
    public RibbonItem AddItem(RibbonItemData itemData)
    {
      var item = new PushButton((PushButtonData)itemData);
      _items.Add(item);
      return item;
    }
    public IList<RibbonItem> GetItems() => _items.ToList();
  }

  public abstract class RibbonItemData
  {
    protected RibbonItemData(string name, string text) { Name = name; Text = text; }
    public string Name { get; }
    public string Text { get; set; }
    public string ToolTip { get; set; }
  }

  public class PushButtonData : RibbonItemData
  {
    public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
    {
      AssemblyName = assemblyName; ClassName = className;
    }
    public string AssemblyName { get; }
    public string ClassName { get; }
    // kept untyped so that the class loads where the presentation framework is missing (Mono)
    private object _largeImage;
    public System.Windows.Media.ImageSource LargeImage { get => (System.Windows.Media.ImageSource)_largeImage; set => _largeImage = value; }
  }

  public class RibbonItem
  {
    internal RibbonItem(string name) { Name = name; }
    public string Name { get; }
  }

  public class PushButton : RibbonItem
  {
    internal PushButton(PushButtonData data) : base(data.Name)
    {
      AssemblyName = data.AssemblyName; ClassName = data.ClassName;
    }
    public string AssemblyName { get; }
    public string ClassName { get; }
  }
}

namespace Autodesk.Revit.UI.Selection
{
  /// <summary>The elements selected in a document; nothing is drawn here, so nothing shows or reads them.</summary>
  public class Selection
  {
    internal Selection() { }
    public void SetElementIds(ICollection<ElementId> elementIds) { }
  }
}

namespace Autodesk.Revit.UI.Events
{
  public class IdlingEventArgs : EventArgs
  {
  }
}
