/*
 * Holds two maps in memory for one document at a time: element unique id to assembly mark, and
 * element unique id to single part mark. They are mirrored into one DataStorage element tagged
 * with an extensible storage schema. Read replaces the cached maps with the stored ones and
 * remembers the document. SetMark edits a map, and Save writes both maps back inside a
 * transaction, creating the DataStorage on first use. The window flag and _doc together decide
 * whether SetMark reuses the cached maps or reads them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    /// <summary>
    /// Keeps the assembly marks and the single part marks that the steel-detailing application
    /// gives the elements, by element, in the document's extensible storage. Marks set between
    /// StartMarkUpdateWindow and EndMarkUpdateWindow are written when the window ends; a mark set
    /// outside a window is written at once.
    /// </summary>
    public static class SteelMarksUtils
    {
        /// <summary>
        /// Both the schema and the DataStorage are found by this GUID, so marks saved under another
        /// GUID are not read back.
        /// </summary>
        static readonly Guid SchemaGuid = new Guid("{CEDB8524-D7FD-4356-ADB2-D9D8886AF8D6}");
        static readonly string Vendor = "ADSK";
        static readonly string SchemaName = "AdvanceSteelMarks";
        static readonly string FieldMarks = "Marks";
        static readonly string FieldSinglePartMarks = "SinglePartMarks";

        /// <summary>
        /// The document the maps were read from; Save and GetDataStorage act on it, not on a doc
        /// argument.
        /// </summary>
        private static Document _doc;
        private static IDictionary<string, string> _marks = new Dictionary<string, string>();
        private static IDictionary<string, string> _singlePartMarks = new Dictionary<string, string>();
        private static bool _isWindowOpen;

        public static void StartMarkUpdateWindow(Document doc)
        {
            // Every start reloads the maps, so the window begins from what the document holds.
            Read(doc);
            _isWindowOpen = true;
        }

        public static void EndMarkUpdateWindow(Document doc)
        {
            // Saves only when the window was opened on this same document; ending it for another
            // document writes nothing but still closes the window.
            if (_isWindowOpen && doc == _doc)
                Save();
            _isWindowOpen = false;
        }

        public static void AddOrUpdateMarkData(Reference reference, Document doc, string mark)
        {
            SetMark(reference, doc, mark, false);
        }

        public static void AddOrUpdateSinglePartMarkData(Reference reference, Document doc, string mark)
        {
            SetMark(reference, doc, mark, true);
        }

        private static void SetMark(Reference reference, Document doc, string mark, bool singlePart)
        {
            if (reference == null || doc == null)
                return;

            // Outside a window, or for another document, the maps are read again first. During a
            // window a different document replaces _doc, so EndMarkUpdateWindow with the first
            // document then writes nothing.
            if (!_isWindowOpen || doc != _doc)
                Read(doc);

            // Marks are keyed by the element's unique id string; a null mark is stored as an empty
            // string, and a later mark for the same element replaces the earlier one.
            string uniqueId = reference.GetUniqueId(doc);
            if (string.IsNullOrEmpty(uniqueId))
                return;

            (singlePart ? _singlePartMarks : _marks)[uniqueId] = mark ?? string.Empty;

            // Outside a window every mark costs one transaction that rewrites both maps.
            if (!_isWindowOpen)
                Save();
        }

        private static void Read(Document doc)
        {
            _doc = doc;
            // The maps are reset before reading, so a document without stored marks starts empty
            // instead of keeping another document's marks.
            _marks = new Dictionary<string, string>();
            _singlePartMarks = new Dictionary<string, string>();

            // If GetSchema gives null, GetDataStorage gives null as well, the entity stays null
            // and both maps stay empty.
            var entity = GetDataStorage(GetSchema())?.GetEntity(GetSchema());
            if (entity == null || !entity.IsValid())
                return;

            // Copies the stored maps into new dictionaries, so later edits change only memory
            // until Save.
            _marks = new Dictionary<string, string>(entity.Get<IDictionary<string, string>>(FieldMarks));
            _singlePartMarks = new Dictionary<string, string>(entity.Get<IDictionary<string, string>>(FieldSinglePartMarks));
        }

        private static void Save()
        {
            var schema = GetSchema();
            if (_doc == null || schema == null)
                return;

            // Runs in its own transaction, or inside the caller's one when the document is already
            // modifiable.
            TransactionManager.StartAndCommit(_doc, ResourceManager.GetString("S123"), () =>
            {
                var dataStorage = GetDataStorage(schema);
                if (dataStorage == null)
                {
                    // The first save creates the single DataStorage element; later saves find it
                    // again through the schema filter.
                    dataStorage = DataStorage.Create(_doc);
                    dataStorage.Name = schema.SchemaName;
                }

                // A fresh entity holding the full maps replaces the previous one, so every save
                // writes all marks and not only the changed ones.
                var entity = new Entity(schema);
                entity.Set<IDictionary<string, string>>(FieldMarks, _marks);
                entity.Set<IDictionary<string, string>>(FieldSinglePartMarks, _singlePartMarks);
                dataStorage.SetEntity(entity);
                return true;
            });
        }

        private static DataStorage GetDataStorage(Schema schema)
        {
            if (_doc == null || schema == null)
                return null;

            return new FilteredElementCollector(_doc).OfClass(typeof(DataStorage))
                .WherePasses(new ExtensibleStorageFilter(schema.GUID))
                .OfType<DataStorage>()
                .FirstOrDefault();
        }

        private static Schema GetSchema()
        {
            // A schema already registered in the session is reused instead of being built again.
            var schema = Schema.ListSchemas().FirstOrDefault(x => x.GUID == SchemaGuid);
            if (schema != null)
                return schema;

            // If building fails, the exception is swallowed and null is returned; Read and Save
            // then do nothing.
            try
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(SchemaGuid);
                schemaBuilder.SetVendorId(Vendor);
                schemaBuilder.SetSchemaName(SchemaName);
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                schemaBuilder.AddMapField(FieldMarks, typeof(string), typeof(string));
                schemaBuilder.AddMapField(FieldSinglePartMarks, typeof(string), typeof(string));
                schema = schemaBuilder.Finish();
            }
            catch (Exception)
            {
            }
            return schema;
        }
    }
}
