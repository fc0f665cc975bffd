/*
 * Moves the add-in's element mapping data in a Revit document through two storage formats in turn.
 * The first step reads an integer shared parameter from the elements into a table keyed by numeric
 * element id, with the project information's value kept as the seed. It saves that table and
 * removes the bindings of two shared parameters. The second step rekeys the table by element
 * UniqueId, saves it, and erases the older schema with all of its entities. Each binding removal
 * and the schema erase run in their own committed transaction.
 */
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class DocumentUpgradeFunctions
    {
        public static void Upgrade(Document doc)
        {
            bool save = false;
            // A null document leaves everything unchanged.
            if (doc != null)
            {
                // This step must run first, because the 2019 step reads the id-keyed table that
                // this step fills.
                save |= UpgradeDocTo2017(doc);
                UpgradeDocTo2019(doc);
            }
        }

        private static bool UpgradeDocTo2017(Document doc)
        {
            bool save = false;

            Guid guidPmap = new Guid("{2EFA6164-B299-44FC-A5F6-78B220BC99D5}");
            Guid guidLoid = new Guid("{056B8C54-AE0C-4769-8C3D-FE0722DCC0DA}");

            var paraPmap = SharedParameterElement.Lookup(doc, guidPmap);

            // If this parameter is not in the document, nothing is read or removed and the method
            // returns false.
            if (paraPmap != null)
            {
                // The greater-or-equal-to-0 rule keeps only elements that carry the parameter with
                // a value of 0 or more.
                var filter = new ElementParameterFilter(ParameterFilterRuleFactory.CreateGreaterOrEqualRule(paraPmap.Id, 0));
                var collector = new FilteredElementCollector(doc);
                collector.WherePasses(filter);

                MappingTableData2017 tableMap = new MappingTableData2017(doc);

                foreach (var item in collector)
                {
                    var paraValue = RevitLinkUtils.ParameterByName(item, paraPmap.Name);
                    // The project information's value becomes the seed, not a table row.
                    if (item is ProjectInfo)
                    {
                        tableMap.Seed = ParameterUtils.GetParameterValue<int>(paraValue);
                    }
                    else
                    {
                        // The element id is cast to int, and an id already present is skipped, so
                        // the first value stays. For example, element 350 holding 7 gives
                        // Table[350] = 7.
                        int key = (int)item.Id.Value;
                        if (!tableMap.Table.ContainsKey(key))
                        {
                            tableMap.Table.Add(key, ParameterUtils.GetParameterValue<int>(paraValue));
                        }
                    }
                }
                tableMap.Save();

                List<SharedParameterElement> paraToBeDeleted = new List<SharedParameterElement>();
                paraToBeDeleted.Add(paraPmap);
                // Lookup can return null when the second parameter is missing, so the loop below
                // checks each entry.
                paraToBeDeleted.Add(SharedParameterElement.Lookup(doc, guidLoid));

                foreach (var item in paraToBeDeleted)
                {
                    if (item != null)
                    {
                        var definition = item.GetDefinition();
                        // Only definitions that are still bound get removed, and each removal sets
                        // save.
                        if (definition != null && doc.ParameterBindings.Contains(definition))
                        {
                            save = true;
                            TransactionManager.StartAndCommit(doc, ResourceManager.GetString("R104"), () =>
                            {
                                return doc.ParameterBindings.Remove(definition);
                            });
                        }
                    }
                }
            }
            return save;
        }

        private static bool UpgradeDocTo2019(Document doc)
        {
            bool saveDocument = false;
            MappingTableData2017 oldTable = new MappingTableData2017(doc);
            // An empty old table means there is nothing to convert, so the old schema is left in
            // place and false is returned.
            if (oldTable.Table.Count != 0)
            {
                MappingTableData2019 newTable = new MappingTableData2019(doc);
                newTable.Seed = oldTable.Seed;
                newTable.Version = oldTable.Version;
                foreach (var mapping in oldTable.Table)
                {
                    // The stored int is turned back into an ElementId. Elements that no longer
                    // exist are dropped, and the key becomes the element's UniqueId string, so 350
                    // → 7 becomes that element's UniqueId → 7.
                    Element el = doc.GetElement(new ElementId(mapping.Key));
                    if (el != null && !newTable.Table.ContainsKey(el.UniqueId))
                        newTable.Table.Add(el.UniqueId, mapping.Value);
                }
                newTable.Save();
                TransactionManager.StartAndCommit(doc, "Delete Schema", () =>
                {
                    // The schema is found among all schemas listed in memory by matching
                    // MappingTableData2017.SchemaGuid.
                    var schema = Autodesk.Revit.DB.ExtensibleStorage.Schema.ListSchemas().
                                                                            Where(x => x.GUID == MappingTableData2017.SchemaGuid).
                                                                            FirstOrDefault();
                    if (schema != null)
                    {
                        doc.EraseSchemaAndAllEntities(schema);
                    }
                    // This is set inside the delegate, so it becomes true only if StartAndCommit
                    // runs the delegate.
                    saveDocument = true;
                    return true;
                });
            }
            return saveDocument;
        }
    }
}
