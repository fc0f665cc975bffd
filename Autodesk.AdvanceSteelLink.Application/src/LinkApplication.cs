using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

namespace Autodesk.AdvanceSteelLink.Application
{
    /// <summary>
    /// The add-in's start: reads the settings and the resources for the host's language, registers
    /// the warnings, routes the host's document events to DocumentEvents and adds one ribbon button
    /// for each command.
    /// </summary>
    public class LinkApplication : IExternalApplication
    {
        public Result OnStartup(UIControlledApplication application)
        {
            if (!Settings.Init(application.ControlledApplication))
                return Result.Failed;
            ResourceManager.Init(application.ControlledApplication.Language);
            RevitWarnings.Register();

            application.ControlledApplication.DocumentOpened += OnDocumentOpened;
            application.ControlledApplication.DocumentCreated += DocumentEvents.Update;

            RibbonPanel panel = application.CreateRibbonPanel(ResourceManager.GetString("Application_Ribbon_Panel"));
            string assembly = Assembly.GetExecutingAssembly().Location;
            AddButton(panel, "Import", typeof(ImportCommand).FullName, assembly);
            AddButton(panel, "Export", typeof(ExportCommand).FullName, assembly);
            AddButton(panel, "Synchronize", "Autodesk.AdvanceSteelLink.Synchronization.SyncCommand", Path.Combine(Path.GetDirectoryName(assembly), "Autodesk.AdvanceSteelLink.Synchronization.dll"));
            AddButton(panel, "Settings", typeof(SettingsCommand).FullName, assembly);
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            application.ControlledApplication.DocumentOpened -= OnDocumentOpened;
            application.ControlledApplication.DocumentCreated -= DocumentEvents.Update;
            DocumentEvents.Clear();
            return Result.Succeeded;
        }

        private static void OnDocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            DocumentUpgradeFunctions.Upgrade(e.Document);
            DocumentEvents.Update(sender, e);
        }

        private static void AddButton(RibbonPanel panel, string name, string className, string assemblyName)
        {
            PushButtonData data = new PushButtonData(name, ResourceManager.GetString("Application_Ribbon_" + name), assemblyName, className);
            data.ToolTip = data.Text;
            try
            {
                SetImage(data);
            }
            catch (TypeLoadException)
            {
                // no presentation framework on this machine (Mono): the button goes without its image
            }
            panel.AddItem(data);
        }

        private static void SetImage(PushButtonData data)
        {
            data.LargeImage = ResourceManager.GetObject<Icon>("AsAcExtRvt").ToImageSource();
        }
    }
}
