/*
 * Keeps a string-to-integer map, a version number and a seed in Revit extensible storage, so they
 * persist with the document. The constructor reads the stored values at once. Read looks up the
 * DataStorage element that carries the schema and copies its entity's fields into the properties,
 * or creates that element with an empty entity if none exists. Callers change Table, Version or
 * Seed in memory and then call Save, which writes them back in a transaction only when they differ
 * from what is stored. GetSchema finds the schema by GUID or builds it, and every read and write
 * goes through that schema.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

using ResourceManager = Autodesk.AdvanceSteelLink.Application.ResourceManager;

namespace Autodesk.AdvanceSteelLink.Application.ExtensibleStorage
{
    /// <summary>
    /// Holds one document's mapping; the generic arguments match the map field's key and value
    /// types.
    /// </summary>
    public class MappingTableData2019 : IMappingTable<MappingTableData2019, string, int>
    {
        // The schema GUID
        static readonly Guid SchemaGuid = new Guid("{26C47D3F-B20D-4F7B-BAAE-16A69EEDC6D6}");

        // The schema vendor name
        static readonly string Vendor = "ADSK";

        // The Schema name
        static readonly string SchemaName = "AdvanceSteelExtension";

        // The schema Field name
        static readonly string FieldVersion = "Version";
        /// <summary>
        /// These names are the schema's field names. GetSchema builds the fields with them, and
        /// Read, Save and IsUpToDate look fields up by them, so all uses must stay the same.
        /// </summary>
        static readonly string FieldSeed = "Seed";
        static readonly string FieldRevitUniqueIdToALDENORIdMap = "RevitUniqueIdToALDENORIdMap";

        // Data Members
        private Document _doc;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="doc">The Revit document</param>
        public MappingTableData2019(Document doc)
        {
            if (doc == null)
            {
                throw new ArgumentNullException("doc", "The input document is null");
            }

            _doc = doc;

            // By default
            Version = 0;
            Seed = 0;
            Table = new Dictionary<string, int>();

            // Because the constructor reads, building an instance on a document that lacks the
            // storage element creates that element, which commits a transaction on the document.
            Read();
        }

        public IDictionary<string, int> Table { get; set; }
    
        public int Version { get; set; }

        /// <summary>
        /// Resets only the in-memory values; the stored data stays unchanged until Save is called.
        /// </summary>
        public void Clear()
        {
            Version = 0;
            Seed = 0;
            Table.Clear();
        }

        public void Read()
        {
            var schema = GetSchema();

            var ds = LookupDataStorage(_doc, schema);

            // When no element exists, one is created holding a fresh entity, and the defaults set
            // by the constructor stay in place.
            if (ds == null)
            {
                // Create data storage
                CreateDataStorage(_doc, schema);
            }
            else
            {
                // Get the data 
                var entity = ds.GetEntity(schema);
                // If the entity is missing or invalid, the current in-memory values are kept.
                if ((entity == null) || !entity.IsValid())
                    return;

                Version = entity.Get<int>(FieldVersion);
                Seed = entity.Get<int>(FieldSeed);
                // Table is replaced by the dictionary read from the entity, not merged into the
                // existing one.
                Table = entity.Get<IDictionary<string, int>>(FieldRevitUniqueIdToALDENORIdMap);
            }
        }

        public void Save()
        {
            var schema = GetSchema();
            // Falling back to creation lets Save work even if Read never found or made an element.
            var ds = LookupDataStorage(_doc, schema) ?? CreateDataStorage(_doc, schema);
            var entity = ds.GetEntity(schema);

            // Check if entity exist (should be already created in Read)
            if ((entity == null) || !entity.IsValid())
            {
                entity = new Entity(schema);
            }

            // Check if entity is the same version
            if (IsUpToDate(entity))
                return;

            // Set the value in entity
            entity.Set<int>(FieldVersion, this.Version);
            entity.Set<int>(FieldSeed, this.Seed);
            entity.Set<IDictionary<string, int>>(FieldRevitUniqueIdToALDENORIdMap, this.Table);

            // Only SetEntity runs inside the transaction; the Set calls above change the entity
            // object in memory.
            Utils.TransactionManager.StartAndCommit<bool>(_doc, ResourceManager.GetString("R105"),
                                                            () =>
                                                           {
                                                               ds.SetEntity(entity);
                                                               return true;
                                                           });
        }

        public int Seed { get; set; }

        public Document Document
        {
            get
            {
                return _doc;
            }
        }

        private Schema GetSchema()
        {
            // Schemas are matched by GUID only; the name, vendor and access levels are applied
            // only when building a new one.
            var schema = Schema.ListSchemas()
                               .Where(x => x.GUID == SchemaGuid)
                               .FirstOrDefault();


            // If building fails, the exception is caught and null is returned, and
            // LookupDataStorage then returns null for that null schema.
            if (schema == null)
            {
                try
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(SchemaGuid);

                    // Set read and write access
                    schemaBuilder.SetVendorId(Vendor);
                    schemaBuilder.SetSchemaName(SchemaName);
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);

                    // create simple fields
                    schemaBuilder.AddSimpleField(FieldVersion, typeof(int));
                    schemaBuilder.AddSimpleField(FieldSeed, typeof(int));

                    // create MapField
                    schemaBuilder.AddMapField(FieldRevitUniqueIdToALDENORIdMap, typeof(string), typeof(int));

                    schema = schemaBuilder.Finish();
                }
                catch (Exception)
                {

                }
            }

            return schema;
        }

        private DataStorage LookupDataStorage(Document document, Schema schema)
        {
            if ((document == null) || (schema == null))
                return null;

            FilteredElementCollector collector = new FilteredElementCollector(document);
            collector.OfClass(typeof(DataStorage));

            // The filter keeps only elements that hold an entity of this schema; if several match,
            // the first one is used.
            return collector.WherePasses(new ExtensibleStorageFilter(schema.GUID))
                .OfType<DataStorage>()
                .FirstOrDefault();
        }

        /// <summary>
        /// dataStorage is assigned inside the lambda and returned after the commit.
        /// </summary>
        private DataStorage CreateDataStorage(Document document, Schema schema)
        {
            DataStorage dataStorage = null;

            Utils.TransactionManager.StartAndCommit<bool>(document, ResourceManager.GetString("R209"),
                                                          () =>
                                                          {
                                                              dataStorage = DataStorage.Create(document);
                                                              dataStorage.Name = schema.SchemaName;

                                                              Entity entity = new Entity(schema);
                                                              dataStorage.SetEntity(entity);

                                                              return true;
                                                          });
            return dataStorage;
        }

        /// <summary>
        /// Returns true only if the version, the seed and every map entry match the in-memory
        /// values. Example: stored Version 1, Seed 5 and map {"a":3}, against Version 1, Seed 5 and
        /// Table {"a":4}. The counts match, but "a" maps to 4 in Table instead of 3, so the result
        /// is false and Save writes.
        /// </summary>
        private bool IsUpToDate(Entity entity)
        {
            int entity_version      = entity.Get<int>(FieldVersion);
            int entity_seed         = entity.Get<int>(FieldSeed);
            var entity_table        = entity.Get<IDictionary<string, int>>(FieldRevitUniqueIdToALDENORIdMap);

            if (entity_version != Version)
                return false;

            if (entity_seed != Seed)
                return false;

            // Equal counts, together with every stored key being found in Table with the same
            // value, mean the two maps hold exactly the same pairs.
            if (entity_table.Count != Table.Count)
                return false;

            // compare table 
            foreach (var entry in entity_table)
            {
                int aldenorId = -1;

                if (!Table.TryGetValue(entry.Key, out aldenorId))
                    return false;

                if (aldenorId != entry.Value)
                    return false;
            }

            return true;
        }
    }
}
