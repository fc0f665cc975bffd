// The host's part for trying the add-in: makes the stand-in host application and a new document,
// starts the add-ins that the .addin manifests beside it name, runs their commands (the ribbon
// buttons) by name in the order given on the command line, raising the Idling event after each,
// and prints what the document holds.
// Usage: Host <command>...   (for instance: Host Settings, Host Import Export)
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

class Program
{
    static int Main(string[] args)
    {
        var application = new Application();
        var controlled = new UIControlledApplication(application);
        var uiApp = new UIApplication(application);
        string folder = AppDomain.CurrentDomain.BaseDirectory;
        // the host's install names its steel-connections data folder in the machine environment,
        // and the host loads its settings assembly before the add-ins start
        if (Environment.GetEnvironmentVariable("SteelConnectionsDataPath") == null)
            Environment.SetEnvironmentVariable("SteelConnectionsDataPath", Path.Combine(folder, "SteelConnections"));
        Assembly.LoadFrom(Path.Combine(folder, "ASSettings.dll"));
        var started = Directory.GetFiles(folder, "*.addin")
            .SelectMany(manifest => XDocument.Load(manifest).Descendants("AddIn"))
            .Where(addIn => (string)addIn.Attribute("Type") == "Application")
            .Select(addIn => (IExternalApplication)Assembly.LoadFrom(Path.Combine(folder, (string)addIn.Element("Assembly")))
                .CreateInstance((string)addIn.Element("FullClassName")))
            .Where(addIn => addIn.OnStartup(controlled) == Result.Succeeded).ToList();
        Document doc = application.NewProjectDocument(string.Empty);

        int rc = 0;
        foreach (string name in args)
        {
            PushButton button = controlled.GetRibbonPanels().SelectMany(p => p.GetItems()).OfType<PushButton>().FirstOrDefault(b => b.Name == name);
            if (button == null)
            {
                Console.WriteLine(name + ": no such command");
                return 2;
            }
            var command = (IExternalCommand)Assembly.LoadFrom(Path.Combine(folder, button.AssemblyName)).CreateInstance(button.ClassName);
            string message = string.Empty;
            Result result;
            try
            {
                result = command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
            }
            catch (Exception e)
            {
                // as the host does: a command that throws has failed, and the next one runs
                result = Result.Failed;
                message = e.Message;
            }
            Console.WriteLine(name + ": " + result + (string.IsNullOrEmpty(message) ? "" : " (" + message + ")"));
            if (result == Result.Failed)
                rc = 1;
            uiApp.RaiseIdling();
        }

        foreach (Element element in new FilteredElementCollector(doc).WhereElementIsNotElementType())
        {
            Element type = doc.GetElement(element.GetTypeId());
            string location = element.Location is LocationPoint point ? "at " + point.Point
                : element.Location is LocationCurve curve ? "from " + curve.Curve.GetEndPoint(0) + " to " + curve.Curve.GetEndPoint(1) : "";
            Console.WriteLine(element.GetType().Name + " " + element.Id + " " + element.Name + (type == null ? "" : " type " + type.Name) + " " + location);
        }
        started.ForEach(addIn => addIn.OnShutdown(controlled));
        return rc;
    }
}
