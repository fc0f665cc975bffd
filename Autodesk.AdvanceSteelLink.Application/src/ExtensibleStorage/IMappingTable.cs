/*
 * Contract for a persisted lookup table with a version number, where Read loads it, Save stores it
 * and Clear resets it.
 */
using System;
using System.Collections.Generic;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.AdvanceSteelLink.Application.ExtensibleStorage
{
    public interface IMappingTable<T, TKey, TResult>
    {
        void Read();
        void Save();
        void Clear();

        int Version { get; set; }
        IDictionary<TKey, TResult> Table { get; set; }
    }
}
