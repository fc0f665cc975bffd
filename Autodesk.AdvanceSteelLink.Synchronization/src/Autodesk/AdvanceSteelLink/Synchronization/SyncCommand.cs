/*
 * External Revit command that starts a synchronization session. Execute initializes the link,
 * clears caches, builds the host model and creates the sync manager. It then registers type
 * descriptors and configures names and paths before initSynchronisation. When Revit has a main
 * window, document events close the manager and the Idling event drains the request queue held by
 * the HostApplicationLink. Every queued request is applied to the active document inside one
 * transaction group, mark updates are framed around the batch, and all exceptions are dumped
 * rather than propagated.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Diagnostics;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Steel;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.Attributes;
using AdvanceSyncALDENORLib21;
using Autodesk.AdvanceSteelLink.Application;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;

namespace Autodesk.AdvanceSteelLink.Synchronization
{
    /// <summary>
    /// With manual transaction mode the command opens its own transactions. OnIdling wraps its work
    /// in a TransactionGroup.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class SyncCommand : IExternalCommand
    {
        private HostApplicationLink _hostAppLink;
        private IGRTCSyncALDENORManager _syncManager;
        /// <summary>
        /// Static, so it is shared by every SyncCommand instance. Once a session has started, later
        /// Execute calls return Succeeded without opening another.
        /// </summary>
        public static bool IsDialogOpen;
        public SyncCommand()
        {
            _hostAppLink = null;
            _syncManager = null;
        }
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;            
            try
            {
                if (IsDialogOpen)
                    return Result.Succeeded;
                bool bUpdateMarks = false;
                // bUpdateMarks is false here. Any result other than Succeeded aborts before the
                // cache or manager is touched.
                if(RevitLinkUtils.InitApplication(uiApp, bUpdateMarks) != Result.Succeeded)
                    return Result.Failed;

                // The cache is cleared before BuildAppHostModel, so the model is built after a
                // reset rather than on entries left from earlier work.
                RevitCache.ClearAll();
                _hostAppLink = new HostApplicationLink(uiApp);
                _hostAppLink.BuildAppHostModel();

                _syncManager = new GRTCSyncALDENORManager();

                // Needs _syncManager to exist, so it must follow the manager's construction.
                AddTypeDesc();

                
                _syncManager.setALDENORFilePath(GetPath(uiApp));

                _syncManager.setAttElementTypeName(Application.ResourceManager.GetString("S114"));
                _syncManager.setAttEffortsName(Application.ResourceManager.GetString("S115"));
                // Torsor component names are fixed strings, unlike the localized element-type and
                // efforts names above.
                _syncManager.setAttTorsorFxName("Fx");
                _syncManager.setAttTorsorFyName("Fy");
                _syncManager.setAttTorsorFzName("Fz");
                _syncManager.setAttTorsorMxName("Mx");
                _syncManager.setAttTorsorMyName("My");
                _syncManager.setAttTorsorMzName("Mz");
                _syncManager.setAttLevelStoreyName("StoreyName");

                _syncManager.setDialogBarModal(true); 

                _syncManager.setIsUsedFromRevit(true); 
                _syncManager.setHostAppName(Application.ResourceManager.GetString("S100")); 
                _syncManager.setHostAppModelName(Application.ResourceManager.GetString("S100")); 
                _syncManager.setHostAppFilePath(RevitLinkUtils.getActiveDocument(uiApp).PathName);
                _syncManager.setLanguage(1033);

                // Gives the manager the link whose Manager queue OnIdling later drains.
                _syncManager.setHostAppLink(_hostAppLink); 

                // If Revit has no main window handle, nothing is subscribed and IsDialogOpen stays
                // false, but the command still reports Succeeded.
                if (MainProcessHandle != IntPtr.Zero)
                {
                    DocumentEvents.Subscribe(OnDocumentChanged);
                    _syncManager.initSynchronisation(MainProcessHandle.ToInt64());

                    uiApp.Idling += new EventHandler<IdlingEventArgs>(OnIdling);
                    IsDialogOpen = true;
                }
            }
            catch (Exception ex)
            {
                // On any failure the exception is dumped and the cache cleared again, so a partly
                // built session leaves no cached data behind.
                ExceptionDumper.DumpException(ex);
                RevitCache.ClearAll();
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        /// <summary>
        /// Closes the manager on any document event routed here; _syncManager stays assigned
        /// afterwards.
        /// </summary>
        private void OnDocumentChanged(object sender, EventArgs e)
        {
            if(_syncManager != null)
                _syncManager.Close();
        } 

        /// <summary>
        /// Returns IntPtr.Zero when there is no main window. Execute uses that case to skip
        /// starting synchronization.
        /// </summary>
        private IntPtr MainProcessHandle
        {
            get
            {
                Process mainProcess = Process.GetCurrentProcess();
                if (mainProcess == null || mainProcess.MainWindowHandle == IntPtr.Zero)
                    return IntPtr.Zero;
                return mainProcess.MainWindowHandle;
            }
        }
        private string GetPath(UIApplication app)
        {
            // Example: a saved document "C:\Models\tower.rvt" yields "C:\Models"; an unsaved
            // document has an empty PathName and falls through to MyDocuments.
            string filepath = "";
            string hostPath = RevitLinkUtils.getActiveDocument(app).PathName;
            if (!string.IsNullOrEmpty(hostPath))
            {
                // The folder of the saved document is passed; an unsaved document uses the
                // Documents folder instead.
                filepath = Path.GetDirectoryName(hostPath);
            }
            else
            {
                filepath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            }
            return filepath;
        }
        private void OnIdling(object sender, IdlingEventArgs e)
        {
            // Idling fires repeatedly, so both early returns just wait for a later idle call while
            // requests stay queued.
            if (_syncManager == null || _hostAppLink == null)
                return;

            UIApplication app = sender as UIApplication;
            Document doc = RevitLinkUtils.getActiveDocument(app);
            if (TransactionManager.IsAnyTaskInProgress(doc))
                return;

            try
            {
                // All requests drained in one idle pass become one group; Assimilate merges them
                // into a single undo entry.
                using (TransactionGroup tg = new TransactionGroup(RevitLinkUtils.getActiveDocument(app), ResourceManager.GetString("R224")))
                {
                    tg.Start();
                    // Started before any request is applied. The matching EndMarkUpdateWindow is
                    // in finally, so it runs even when a request throws.
                    SteelMarksUtils.StartMarkUpdateWindow(RevitLinkUtils.getActiveDocument(app));

                    SyncArguments item = null;
                    // Checks for a running task before every Pop, so a request is never dequeued
                    // while one is active. The loop ends when Pop yields null, as it does while
                    // the manager is locked.
                    while (!TransactionManager.IsAnyTaskInProgress(doc) && ((item = _hostAppLink.Manager.Pop()) != null))
                    {
                        switch (item.Id)
                        {
                            case RequestId.Create:
                                {
                                    _hostAppLink.applyObjectCreation(item.FileObject);
                                }
                                break;
                            case RequestId.Update:
                                {
                                    _hostAppLink.applyObjectModifications(item.HostObject, item.FileObject, item.Attributes, false);
                                }
                                break;
                            case RequestId.Delete:
                                {
                                    _hostAppLink.applyObjectRemoval(item.HostObject, false);
                                }
                                break;
                            case RequestId.Resolve:
                                {
                                    _hostAppLink.ResolveUnknownSections(item.Elements);
                                }
                                break;
                            case RequestId.PrepareStorage:
                                {
                                    StorageTableUtils.Create(doc, true);
                                }
                                break;
                            case RequestId.SaveStorage:
                                {
                                    StorageTableUtils.Save();
                                }
                                break;
                            // The host model is rebuilt and the cache cleared inside a committed
                            // transaction, and only then is the manager told to Update, so it
                            // reads the rebuilt model.
                            case RequestId.SyncUpdate:
                                {
                                    TransactionManager.StartAndCommit<bool>(doc, ResourceManager.GetString("S125"), () =>
                                    {
                                        _hostAppLink.BuildAppHostModel();
                                        RevitCache.ClearAll();
                                        return true;
                                    }, null);

                                    if (_syncManager != null)
                                        _syncManager.Update();
                                }
                                break;
                        }

                    }
                    tg.Assimilate();
                    tg.Dispose();
                }
            }
            catch(Exception ex)
            {
                // Exceptions are dumped, not rethrown. Requests popped before the failure are
                // gone, and the rest stay queued for the next idle call.
                ExceptionDumper.DumpException(ex);
            }
            finally
            {
                SteelMarksUtils.EndMarkUpdateWindow(RevitLinkUtils.getActiveDocument(app));
            }
        }

        /// <summary>
        /// Kinds are registered in this list's order. A name with no builder in MapDescObjectType
        /// gives null and is skipped without error.
        /// </summary>
        private void AddTypeDesc()
        {
            List<string> garronoNames = new List<string>()
            {
                "GARRONOWall", "GARRONOColumn", "GARRONOSlab",
                "GARRONOBeam", "GARRONOFootingI", "GARRONOFootingC",
                "GARRONOPlate", "GARRONOJoint", "GARRONOGrid"
            };

            foreach (string garronoType in garronoNames)
            {
                GRTCSyncGTCGREXTypeDesc syncDesc = SyncAttributeBuilder.BuildSyncTypeDesc(garronoType);
                if (syncDesc != null)
                    _syncManager.addGARRONOTypeDesc(syncDesc);
            }
        }
    }
}
