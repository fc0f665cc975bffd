/*
 * Static front end to one shared MappingTableData2019 that maps Revit unique id strings to int ids
 * given to IGREX objects. Create must run first for a document: it loads the table, removes
 * duplicate values, can drop keys that no longer resolve, and raises the seed above the largest
 * stored value. The insert and SetALDENORId methods then read and extend the shared table. New ids
 * come from model.GenerateNextID, and model.Seed is copied back so the stored seed follows the
 * model. Save persists the table, and GetReferences turns ids back into References.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.AdvanceSteelLink.Application.Utils;

namespace Autodesk.AdvanceSteelLink.Application.ExtensibleStorage {
    public static class StorageTableUtils
    {
        #region Fields

        /// <summary>
        /// Only one table exists at a time, and calling Create again replaces it. Most methods use
        /// it without a null check, so they require Create to have run; only Save, Seed and Version
        /// tolerate null.
        /// </summary>
        private static MappingTableData2019 _mappingTable;

        #endregion

        #region Public Methods

        public static void Create(Document doc, bool validateKeys = false)
        {
            if (doc == null)
                throw new ArgumentNullException("doc", "The input document is null");

            _mappingTable = new MappingTableData2019(doc);
            // Cleanup runs before the seed check, so the maximum is taken over the deduplicated
            // and validated values.
            CleanUpTable(validateKeys);

            if (_mappingTable.Table.Count > 0)
            {
                // Worked example: if the largest value is 164, then (164 - 4) * 0.0625 = 10, so a
                // seed below 10 becomes 11. The cast truncates toward zero.
                var max = (int)((_mappingTable.Table.Values.Max() - 4) * 6.25e-2);
                if (_mappingTable.Seed < max)
                {
                    _mappingTable.Seed = (max + 1);
                }
            }
        }

        /// <summary>
        /// Null arguments and keys that are already mapped are ignored, so the first mapping
        /// recorded for an element is kept.
        /// </summary>
        public static void Insert(Element element, ADVANCEEXCHANGEMODELLib21.IGREXObject garronoObject)
        {
            if (element != null &&
                garronoObject != null &&
                !_mappingTable.Table.ContainsKey(element.UniqueId))
            {
                _mappingTable.Table.Add(element.UniqueId, garronoObject.ID);
            }
        }
        
        /// <summary>
        /// Only a non-empty unique id with a positive id is stored, and an existing entry is never
        /// overwritten.
        /// </summary>
        public static void Insert(Reference reference, int aldenorId)
        {
            var uniqueId = reference.GetUniqueId(_mappingTable.Document);
            if (!string.IsNullOrEmpty(uniqueId) &&
                aldenorId > 0 &&
                !_mappingTable.Table.ContainsKey(uniqueId))
            {
                _mappingTable.Table.Add(uniqueId, aldenorId);
            }
        }

        /// <summary>
        /// Gives the object a new id without recording any mapping, then syncs the stored seed with
        /// the model.
        /// </summary>
        public static void SetALDENORId(this ADVANCEEXCHANGEMODELLib21.IGREXObject garronoObject,
                                    ADVANCEEXCHANGEMODELLib21.IGREXModel model)
        {
            if (garronoObject == null || model == null)
                return;

            garronoObject.ID = model.GenerateNextID();
            _mappingTable.Seed = model.Seed;
        }

        public static void SetALDENORId(Reference reference,
                                    ADVANCEEXCHANGEMODELLib21.IGREXObject garronoObject,
                                    ADVANCEEXCHANGEMODELLib21.IGREXModel model)
        {
            if (garronoObject == null || model == null)
                return;

            // With no reference there is no key to record, so the object gets a fresh unmapped id.
            if (reference == null)
            {
                SetALDENORId(garronoObject, model);
                return;
            }

            var uniqueId = reference.GetUniqueId(_mappingTable.Document);
            SetALDENORId(uniqueId, garronoObject, model);
        }

        public static void SetALDENORId(string uniqueId, 
                                    ADVANCEEXCHANGEMODELLib21.IGREXObject garronoObject,
                                    ADVANCEEXCHANGEMODELLib21.IGREXModel model)
        {
            if (string.IsNullOrEmpty(uniqueId) || 
                garronoObject == null || 
                model == null)
            {
                return;
            }

            // A stored nonzero id is reused without touching the model. A stored 0 is replaced by
            // a new id, and a missing key is added with a new id. For example, {"a":12} gives 12
            // back, while {"a":0} generates an id and writes it back. The seed is synced only when
            // an id was generated.
            int aldenorId = 0;
            if (_mappingTable.Table.ContainsKey(uniqueId))
            {
                aldenorId = _mappingTable.Table[uniqueId];
                if (aldenorId == 0)
                {
                    aldenorId = model.GenerateNextID();
                    _mappingTable.Table[uniqueId] = aldenorId;
                    StorageTableUtils.Seed = model.Seed;
                }
            }
            else
            {
                aldenorId = model.GenerateNextID();
                _mappingTable.Table.Add(uniqueId, aldenorId);
                StorageTableUtils.Seed = model.Seed;
            }

            garronoObject.ID = aldenorId;
        }

        public static void Save()
        {
            if (_mappingTable != null)
            {
                _mappingTable.Save();
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns 0 until Create has set up the table, and the setter is silently ignored in that
        /// state.
        /// </summary>
        public static int Seed
        {
            get
            {
                int seed = 0;
                if (_mappingTable != null)
                {
                    seed = _mappingTable.Seed;    
                }
                return seed;
            }
            set
            {
                if (_mappingTable != null)
                {
                    _mappingTable.Seed = value;
                }
            }
        }

        public static int Version
        {
            get
            {
                int version = 0;
                if (_mappingTable != null)
                {
                    version = _mappingTable.Version;
                }
                return version;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Reverse lookup: every key holding the value is tried, and keys that no longer resolve in
        /// the document are skipped, so the result can be empty.
        /// </summary>
        public static List<Reference> GetReferences(int value)
        {
            var references = new List<Reference>();

            // Get a list of unique ids from the mapping table pairs that have a
            // value equal to the passed in one
            List<string> uniqueIds = _mappingTable.Table.Where(pair => pair.Value == value)
                                                        .Select(x => x.Key)
                                                        .ToList();
            foreach (var uniqueId in uniqueIds)
            {
                var reference = GetReferenceFromUniqueId(uniqueId);
                if (reference != null)
                {
                    references.Add(reference);
                }
            }
            return references;
        }

        /// <summary>
        /// An empty or unknown id returns 0, which callers cannot tell apart from a stored 0.
        /// </summary>
        public static int GetValue(string uniqueId)
        {
            if (string.IsNullOrEmpty(uniqueId)) {
                return 0;
            }

            if (_mappingTable.Table.ContainsKey(uniqueId))
            {
                return _mappingTable.Table[uniqueId];
            }
            return 0;
        }

        public static int GetValue(Reference reference)
        {
            var uniqueId = reference.GetUniqueId(_mappingTable.Document);
            return GetValue(uniqueId);
        }

        /// <summary>
        /// Keys are only collected here because removing them while enumerating the dictionary
        /// would throw; CleanUpTable removes them afterwards.
        /// </summary>
        static List<string> GetUnusedKeys()
        {
            // Get keys where reference value is null
            var unusedKeys = new List<string>();
            foreach (var uniqueId in _mappingTable.Table.Keys)
            {
                var reference = GetReferenceFromUniqueId(uniqueId);
                if (reference == null)
                {
                    unusedKeys.Add(uniqueId);
                }
            }
            return unusedKeys;
        }

        static void CleanUpTable(bool validateKeys)
        {
            bool modified = false;

            // Keep unique values
            var cleanDic = _mappingTable.Table
                                        .GroupBy(pair => pair.Value)
                                        .Select(group => group.First())
                                        .ToDictionary(pair => pair.Key, 
                                                      pair => pair.Value);
            // Worked example: {a:5, b:5, c:7} becomes {a:5, c:7}. Which key survives a shared
            // value depends on enumeration order, and a drop in the count marks the table as
            // changed.
            if (cleanDic.Count != _mappingTable.Table.Count) {
                _mappingTable.Table = cleanDic;
                modified = true;
            }

            if (validateKeys)
            {
                // Remove keys that are no longer supported in current doc
                var keysToRemove = GetUnusedKeys();
                for (int i = 0; i < keysToRemove.Count; ++i)
                {
                    _mappingTable.Table.Remove(keysToRemove[i]);
                }

                if (keysToRemove.Count > 0)
                {
                    modified = true;
                }
            }

            if (modified)
            {
                // Writing happens only when cleanup changed something, so loading an unchanged
                // table causes no transaction.
                Save();                
            }
        }

        static Reference GetReferenceFromUniqueId(string uniqueId)
        {
            if (string.IsNullOrEmpty(uniqueId)) {
                return null;
            }

            Reference reference = null;
            try
            {
                // Ids containing '=' are resolved as subelements through GetSubelement; others are
                // resolved as whole elements. Any exception leaves the result null, so with
                // validateKeys set such keys are treated as unused and removed.
                if (uniqueId.Contains('='))
                {
                    var subelement = _mappingTable.Document.GetSubelement(uniqueId);
                    if (subelement != null)
                    {
                        reference = subelement.GetReference();
                    }
                }
                else
                {
                    var element = _mappingTable.Document.GetElement(uniqueId);
                    if (element != null)
                    {
                        reference = new Reference(element);
                    }
                }
            }
            catch (Exception) { }

            return reference;
        }

        #endregion
    }
}
