/*
 * Stores a map from int element ids to int ids in Revit extensible storage on the document's
 * project information element, together with a version and a seed counter. The constructor sets
 * defaults and then calls Read, so a new instance already holds whatever was saved. Read and Save
 * both find the schema by its GUID and build it on first use. Keys and values are saved as two
 * parallel int arrays, and Read rebuilds the dictionary from them index by index.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Structure;
using Autodesk.AdvanceSteelLink.Application.Utils;

namespace Autodesk.AdvanceSteelLink.Application.ExtensibleStorage
{
    public class MappingTableData2017: IMappingTable<MappingTableData2017, int, int>
    {
        #region Class Fields

        /// <summary>
        /// These four names are the schema's field names, and CreateSchema, Read and Save must all
        /// use the same ones; renaming one stops existing saved data from being read.
        /// </summary>
        private static readonly string FieldVersion = "VERSION";
        private static readonly string FieldSeed = "ALDENOR_SEED";
        private static readonly string FieldElementId = "ELEMENT_ID";
        private static readonly string FieldALDENORId = "ALDENOR_ID";

        private static readonly string SchemaName = "BIMConnect";
        /// <summary>
        /// Read and Save find the schema by this GUID, so changing it leaves earlier saved entities
        /// unreachable.
        /// </summary>
        public static readonly Guid SchemaGuid = new Guid("{727B3A91-FFE1-4BCE-8FB7-C5D1B3015CE9}");

        #endregion

        #region Fields
        private Document _doc;
        #endregion

        #region Constructor
        public MappingTableData2017(Document doc)
        {
            if (doc == null)
                throw new ArgumentNullException("doc", "The input document is null");

            _doc = doc;

            // Defaults are set before Read, so if nothing is stored or ProjectInformation is null
            // the object still holds version 0, seed 0 and an empty table.
            Version = 0;
            Seed = 0;
            Table = new Dictionary<int, int>();
            Read();
        }
        #endregion

        #region Properties

        public IDictionary<int, int> Table { get; set; }

        public int Version { get; set; }

        public int Seed { get; set; }

        public Document Document
        {
            get {
                return _doc;
            }
        }
        #endregion

        #region IMappingTable

        public void Read()
        {
            if (_doc == null || _doc.ProjectInformation == null)
                return;

            // The table is replaced before loading, so earlier in-memory entries are dropped; if
            // no valid entity exists, the table stays empty while Version and Seed keep their
            // previous values.
            Table = new Dictionary<int, int>();

            var schema = Schema.ListSchemas().Where(x => x.GUID == SchemaGuid).FirstOrDefault();
            if (schema == null)
            {
                schema = CreateSchema();
            }

            if (schema != null)
            {
                var entityData = _doc.ProjectInformation.GetEntity(schema);
                if (entityData != null && entityData.IsValid())
                {
                    Version = entityData.Get<int>(FieldVersion);
                    Seed = entityData.Get<int>(FieldSeed);
                    var idList = entityData.Get<IList<int>>(FieldElementId);
                    var aldenorIdList = entityData.Get<IList<int>>(FieldALDENORId);

                    // Pairs are rebuilt only when both arrays have the same length; otherwise the
                    // table stays empty. For a duplicate key the first pair wins: ids [10, 11, 10]
                    // with values [1, 2, 3] give {10:1, 11:2}.
                    if (idList.Count == aldenorIdList.Count)
                    {
                        for (int i = 0; i < idList.Count; i++)
                        {
                            if (!Table.ContainsKey(idList[i]))
                                Table.Add(idList[i], aldenorIdList[i]);
                        }
                    }
                }
            }
        }

        public void Save()
        {
            if (_doc == null || _doc.ProjectInformation == null)
                return;

            var schema = Schema.ListSchemas().Where(x => x.GUID == SchemaGuid).FirstOrDefault();
            if (schema == null)
            {
                schema = CreateSchema();
            }

            if (schema != null)
            {
                var entityData = _doc.ProjectInformation.GetEntity(schema);
                // When the project information has no valid entity for this schema yet, a fresh
                // one is built and filled.
                if (entityData == null || !entityData.IsValid())
                {
                    entityData = new Entity(schema);
                }
  
                entityData.Set<int>(FieldVersion, Version);
                entityData.Set<int>(FieldSeed, Seed);
                // For the Dictionary this class creates, Keys and Values enumerate in the same
                // pair order, which keeps index i of both arrays aligned as Read expects.
                entityData.Set<IList<int>>(FieldElementId, Table.Keys.ToList());
                entityData.Set<IList<int>>(FieldALDENORId, Table.Values.ToList());

                // SetEntity changes the document, which Revit allows only inside an open
                // transaction, so the write is handed to the transaction helper as a delegate.
                TransactionManager.StartAndCommit<bool>(_doc,
                                                          ResourceManager.GetString("R105"),
                                                          () =>
                                                          {
                                                            _doc.ProjectInformation.SetEntity(entityData);
                                                            return true;
                                                          },
                                                          null);
            }
        }

        public void Clear()
        {
            //do nothing
        }

        #endregion

        #region Internal Helpers

        /// <summary>
        /// Builds a publicly readable and writable schema with two int fields and two int array
        /// fields. Any exception is swallowed and null is returned, and in that case Read and Save
        /// do nothing.
        /// </summary>
        private Schema CreateSchema()
        {
            Schema schema = null;

            try
            {
                var sb = new SchemaBuilder(SchemaGuid);
                sb.SetSchemaName(SchemaName);
                sb.SetReadAccessLevel(AccessLevel.Public);
                sb.SetWriteAccessLevel(AccessLevel.Public);

                sb.AddSimpleField(FieldVersion, typeof(int));
                sb.AddSimpleField(FieldSeed, typeof(int));
                sb.AddArrayField(FieldElementId, typeof(int));
                sb.AddArrayField(FieldALDENORId, typeof(int));

                schema = sb.Finish();
            }
            catch (Exception)
            {
            }
            return schema;
        }

        #endregion

    }
}
