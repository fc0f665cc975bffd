/*
 * Imports an exchange model into the active Revit document, creating one Revit element per model
 * object that is not ignored. Import prepares the storage table, grids and project info, and drops
 * the objects whose ids GetIgnoreIds returns. It lets the user review resolved family mappings and
 * writes levels and materials. It then creates every queued object through ImportElement inside a
 * single transaction. The points map filled during Import is static, so all instances share it and
 * it outlives the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Application.Objects;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.IndexingService;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.UI;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.Revit.DB;

namespace Autodesk.AdvanceSteelLink.Application
{
    public class Importer
    {
        public Importer(bool buildLog)
        {
            _buildLog = buildLog;
            _importLog = new RevitImportLog();
        }

        /// <summary>
        /// Returns false only for a null model; a Cancel in the mapping dialog also returns true,
        /// and by then the storage table, grid and project info steps have already run.
        /// </summary>
        public bool Import(GARRONOModel model, String fileName)
        {
            if (model == null)
                return false;

            UIApplication uiApp = RevitLinkUtils.App;
            Document document = RevitLinkUtils.getActiveDocument(uiApp);

            StorageTableUtils.Create(document, true);

            RevitGrid.Clear();
            RevitLinkUtils.ImportProjectInfo(model);

            List<IGREXObject> objects = new List<IGREXObject>(model.Objects.Cast<IGREXObject>());
            Service indexingService = new Service(RevitLinkUtils.GetOrCreateUserApplicationPath());
            // GetIgnoreIds also fills the static points map through its out parameter, replacing
            // whatever a previous import left there.
            List<int> ignoreIds = RevitLinkUtils.GetIgnoreIds(objects, out _pointsOnCreatedObjectsMap, model);
            // Ignored objects are removed before descriptors are resolved, so they never reach the
            // mapping dialog, the level and material sets or the creation queue.
            objects.RemoveAll(new Predicate<IGREXObject>(x => ignoreIds.Contains(x.ID)));
            FamilyDescriptorArray familyArrayResolved = FamilyMappingUtils.Instance.ResolveDescriptors(indexingService, new ProfileDataProvider(), document, RevitLinkUtils.GetDescriptors(objects));

            if (familyArrayResolved.Any())
            {
                using (ImportMappingDlg dlg = new ImportMappingDlg(familyArrayResolved, uiApp))
                {
                    System.Windows.Forms.DialogResult result = dlg.ShowDialog(uiApp.MainWindowHandle);
                    if ( result == System.Windows.Forms.DialogResult.Cancel )
                        return true;
                }
            }

            // collect all level and materials
            RevitLevels.SetFromALDENOR(objects);
            RevitMaterials.SetFromALDENOR(objects);
            RevitLevels.SaveToRevit(uiApp);
            RevitMaterials.SaveToRevit(uiApp);

            GARRONOObjectEvaluator evaluator = new GARRONOObjectEvaluator();
            PriorityQueue<double, IGREXObject> queue = new PriorityQueue<double, IGREXObject>();
            // Objects are queued with the evaluator rather than kept in list order; the creation
            // loop takes them in the order the queue hands them out.
            foreach (IGREXObject obj in objects)
            {
                queue.Enqueue(obj, evaluator);
            }

            RevitLinkUtils.ExecuteAllTasks(document);

            TransactionManager.StartAndCommit(document, ResourceManager.GetString("R113"), () =>
            {
                while (queue.HasItems)
                    ImportElement(queue.Dequeue(), uiApp);
                return true;
            });

            // Cut back adjustment and the storage save follow the committed transaction, after
            // every element exists.
            RevitPolyBeam.AdjustCutBack(document);
            StorageTableUtils.Save();

            if (this._buildLog)
            {
                _importLog.DoReport(document, fileName);
            }
            return true;
        }

        /// <summary>
        /// Returns null for a null object, when the factory has no Revit type for it, or when
        /// creation fails; a log entry is written whenever the factory returns an object, even if
        /// nothing was created.
        /// </summary>
        public Element ImportElement(IGREXObject obj, UIApplication app, bool isFromSync = false)
        {
            if (obj == null)
                return null;

            Element created = null;
            RevitObject revitObject = RevitFactoryObject.GetObject(obj);
            if (revitObject != null)
            {
                created = revitObject.CreateToRevit(app);
                if (created != null)
                {
                    RevitPhases.ImportParameters(created, obj, app);
                    StorageTableUtils.Insert(created, obj);
                    if (created is Autodesk.Revit.DB.Wall)
                        RevitWallFoundationLink.AddLink(created as Autodesk.Revit.DB.Wall);
                }
                _importLog.LogImportedElement(obj, created, revitObject.SyncType);
            }
            return created;
        }

        private bool _buildLog;
        RevitImportLog _importLog;

        /// <summary>
        /// The objects that the joints of the exchange model created and that are not imported
        /// themselves, by id (RevitLinkUtils.GetJointsCreatedObjectsMap).
        /// </summary>
        public static Dictionary<int, IGREXObject> AsToRevitMappingData { get; set; }

        private static Dictionary<int, Autodesk.AdvanceSteel.Geometry.Point3d> _pointsOnCreatedObjectsMap;
        public static Dictionary<int, Autodesk.AdvanceSteel.Geometry.Point3d> PointsOnCreatedObjectsMap
        {
            get { return _pointsOnCreatedObjectsMap; }
            set { _pointsOnCreatedObjectsMap = value; }
        }
    }
}
