/*
 * Connects Revit to a model-synchronization component through the COM callback interfaces this
 * class implements. BuildAppHostModel exports the active Revit document into a host model kept in
 * _aldenorHostModel. The Model setter then receives the model being compared and computes the
 * ignored IDs and point map that isValid, evaluateAttribute and applyObjectCreation rely on. The
 * display methods map attribute names, type strings and AttBitmapType states to local bitmap
 * numbers, and every one is passed through the native resource DLL before it is returned. Changes
 * are applied in one of two ways: applyAllChanges queues requests on the RequestManager, while the
 * applyObject* methods edit the document directly inside transactions.
 */
using Autodesk.AdvanceSteelLink.Application;
using Autodesk.AdvanceSteelLink.Application.Objects;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteel.CADAccess;
using ADVANCEEXCHANGEMODELLib21;
using AdvanceSyncALDENORLib21;
using AsUtils = Autodesk.AdvanceSteelLink.Application.Utils.ExtensionMethods;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.SteelConnectionsDB;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Autodesk.AdvanceSteelLink.Synchronization
{
  /// <summary>
  /// The fixed Guid gives the class a stable COM identity, so the interface callbacks below can be
  /// bound to it by the component that calls them.
  /// </summary>
  [Guid("3267E7C6-BCC5-4e6d-BD5C-A3051F4A1C78")]
  public class HostApplicationLink : IGRTCHostAppToSyncALDENORLink2, IGRTCHostAppToSyncALDENORLink, IGRTCHostAppToSyncALDENORLink4, IGRTCHostAppToSyncALDENORLink5, IGTCSyncFilter
  {
    #region Resources IDs

    /// <summary>
    /// These are raw local bitmap numbers and are never returned as they are; each one goes through
    /// SyncResWrap.TranslateResourceId, so callers only ever see translated IDs.
    /// </summary>
    public const int TIDB_ATT_LOADS_MODIFIED = 1000;
    public const int TIDB_ATT_LOADS_IDENT = 1001;
    public const int TIDB_ATT_LOADS_HOSTAPP = 1002;
    public const int TIDB_ATT_LOADS_FILE = 1003;

    public const int TIDB_ATT_UNSUPPORTED = 1004;
    public const int TIDB_ATT_UNSUPPORTED_HOSTAPP = 1005;
    public const int TIDB_ATT_UNSUPPORTED_FILE = 1006;

    public const int TIDB_ATT_TORSOR_MODIFIED = 1007;
    public const int TIDB_ATT_TORSOR_IDENT = 1008;
    public const int TIDB_ATT_TORSOR_HOSTAPP = 1009;
    public const int TIDB_ATT_TORSOR_FILE = 1010;

    /// <summary>
    /// Each element type has a group of bitmaps: _HOSTAPP serves abtHostApp, _FILE serves abtFile,
    /// the plain constant serves both abtIdent and abtModified, and _INCOMP serves abtIncompatible
    /// (see getBMPResIDForAtt).
    /// </summary>
    public const int TIDB_ELEMENTTYPE_BEAM_HOSTAPP = 1011;
    public const int TIDB_ELEMENTTYPE_BEAM_FILE = 1012;
    public const int TIDB_ELEMENTTYPE_BEAM = 1013;

    public const int TIDB_ELEMENTTYPE_COLUMN_HOSTAPP = 1014;
    public const int TIDB_ELEMENTTYPE_COLUMN_FILE = 1015;
    public const int TIDB_ELEMENTTYPE_COLUMN = 1016;

    public const int TIDB_ELEMENTTYPE_SLAB_HOSTAPP = 1017;
    public const int TIDB_ELEMENTTYPE_SLAB_FILE = 1018;
    public const int TIDB_ELEMENTTYPE_SLAB = 1019;

    public const int TIDB_ELEMENTTYPE_WALL_HOSTAPP = 1020;
    public const int TIDB_ELEMENTTYPE_WALL_FILE = 1021;
    public const int TIDB_ELEMENTTYPE_WALL = 1022;

    public const int TIDB_ELEMENTTYPE_MODEL = 1023;
    public const int TIDB_ELEMENTTYPE_MATERIAL = 1024;
    public const int TIDB_ELEMENTTYPE_LEVEL = 1025;

    public const int TIDB_ELEMENTTYPE_NODE = 1026;
    public const int TIDB_ELEMENTTYPE_JOINT = 1027;

    public const int TIDB_ELEMENTTYPE_WALL_INCOMP = 1028;
    public const int TIDB_ELEMENTTYPE_SLAB_INCOMP = 1029;
    public const int TIDB_ELEMENTTYPE_COLUMN_INCOMP = 1030;
    public const int TIDB_ELEMENTTYPE_BEAM_INCOMP = 1031;

    public const int TIDB_ELEMENTTYPE_FOOTINGI_HOSTAPP = 1032;
    public const int TIDB_ELEMENTTYPE_FOOTINGI_FILE = 1033;
    public const int TIDB_ELEMENTTYPE_FOOTINGI = 1034;
    public const int TIDB_ELEMENTTYPE_FOOTINGI_INCOMP = 1035;

    public const int TIDB_ELEMENTTYPE_FOOTINGC_HOSTAPP = 1036;
    public const int TIDB_ELEMENTTYPE_FOOTINGC_FILE = 1037;
    public const int TIDB_ELEMENTTYPE_FOOTINGC = 1038;
    public const int TIDB_ELEMENTTYPE_FOOTINGC_INCOMP = 1039;


    /// <summary>
    /// Each type has one bitmap that getBMPResIDForTypeAtts uses for its whole attribute set.
    /// </summary>
    public const int TIDB_SYNC_COLUMN_ATTRIBUTES = 1040;
    public const int TIDB_SYNC_BEAM_ATTRIBUTES = 1041;
    public const int TIDB_SYNC_SLAB_ATTRIBUTES = 1042;
    public const int TIDB_SYNC_WALL_ATTRIBUTES = 1043;
    public const int TIDB_SYNC_FOOTINGC_ATTRIBUTES = 1044;
    public const int TIDB_SYNC_FOOTINGI_ATTRIBUTES = 1045;

    public const int TIDB_ELEMENTTYPE_GRID_HOSTAPP = 1046;
    public const int TIDB_ELEMENTTYPE_GRID_FILE = 1047;
    public const int TIDB_ELEMENTTYPE_GRID = 1048;
    public const int TIDB_ELEMENTTYPE_GRID_INCOMP = 1049;
    public const int TIDB_SYNC_GRID_ATTRIBUTES = 1050;

    #endregion


    /// <summary>
    /// _ignoreIds starts as an empty list rather than null, so isValid accepts every object until
    /// the Model setter runs; both models stay null until BuildAppHostModel and the Model setter
    /// assign them.
    /// </summary>
    public HostApplicationLink(UIApplication uiApp)
    {
      App = uiApp;
      Manager = new RequestManager();
      _ignoreIds = new List<int>();
    }

    /// <summary>
    /// This type string is matched in getBMPResIDForAtt and in getBMPResIDForTypeAtts, so a
    /// grid-specific check has to use this constant in both places.
    /// </summary>
    public const string GARRONO_TYPE_GRID = "GARRONOGrid";

    /// <summary>
    /// Utility wrapper for resources
    /// </summary>
    private class SyncResWrap
    {
      /// <summary>
      /// Every resource lookup in the class goes through this one forwarding point to the native
      /// exports.
      /// </summary>
      public static int TranslateResourceId(int nResource)
          => SyncResWrapx64.TranslateResourceId(nResource);
      public static IntPtr GetResourceModuleHandle()
          => SyncResWrapx64.GetResourceModuleHandle();
    }

    private class SyncResWrapx64
    {
      /// <summary>
      /// The import is bound on the first call, so a missing resources DLL shows up as a
      /// DllNotFoundException at the first bitmap request, not at construction.
      /// </summary>
      [DllImport("Autodesk.AdvanceSteelLink.Synchronization.resources.dll")]
      public static extern int TranslateResourceId(int nResource);

      [DllImport("Autodesk.AdvanceSteelLink.Synchronization.resources.dll")]
      public static extern IntPtr GetResourceModuleHandle();
    }

    /// <summary>
    /// Model built by the host application
    /// </summary>
    private GARRONOModel _aldenorHostModel = null;
    /// <summary>
    /// This holds the model last passed to the Model setter and is handed to AttributeGetter in
    /// evaluateAttribute; it is null until that setter receives a GARRONOModel.
    /// </summary>
    private GARRONOModel _currentModel = null;
    /// <summary>
    /// These are the IDs that isValid rejects; the list is replaced, not appended to, each time
    /// Model is set.
    /// </summary>
    private List<int> _ignoreIds = null;

    /// <summary>
    /// RevitLinkUtils.GetIgnoreIds fills this as an out parameter in the Model setter, and
    /// applyObjectCreation copies it onto Importer before importing.
    /// </summary>
    private Dictionary<int, Autodesk.AdvanceSteel.Geometry.Point3d> _pointsOnCreatedObjectsMap;

    /// <summary>
    /// notifyDlgBarClosed uses this to return focus to the Revit main window.
    /// </summary>
    [DllImport("USER32.DLL")]
    public static extern bool SetForegroundWindow(IntPtr hWnd);

    /// <summary>
    /// Each call replaces any earlier host model with a fresh COM model, so getHostAppModel returns
    /// null until this has run at least once.
    /// </summary>
    public void BuildAppHostModel()
    {
      _aldenorHostModel = new GARRONOModelClass();
      var exporter = new Exporter(false);
      exporter.Export(App, _aldenorHostModel, "");
      // The model's Objects property arrives as a COM array, so it is cast to object[] and then
      // each element to IGREXObject. An element that is not an IGREXObject throws
      // InvalidCastException when RevitMaterials enumerates the sequence.
      RevitMaterials.SetFromALDENOR(((object[])((IGREXModel)_aldenorHostModel).Objects).Cast<IGREXObject>());
    }

    #region Helpers

    /// <summary>
    /// Every document lookup and every selection or view change below goes through this stored UI
    /// application.
    /// </summary>
    public UIApplication App { get; private set; }
    public RequestManager Manager { get; private set; }

    #endregion

    #region IGRTCHostAppToSyncALDENORLink2 Members

    #region Read/write methods

    /// <summary>
    /// Returns a COM object with the value of the requested attribute
    /// </summary>
    /// <param name="strAttName"></param>
    /// <param name="strGARRONOType"></param>
    /// <param name="varGARRONOValues"></param>
    /// <returns></returns>
    public object getAttributeValue(string strAttName, string strGARRONOType, object varGARRONOValues)
    {
      // An empty value array yields the GARRONO type for "Element type" only; a single value is
      // returned as is; two or more values give null.
      object[] objValues = (object[])varGARRONOValues;
      // GetLength(0) is the element count of this one-dimensional array. A null varGARRONOValues
      // casts to null and throws here, and a value that is not an object[] throws
      // InvalidCastException at the cast.
      if (objValues.GetLength(0) == 0)
      {
        // string.Compare is case-sensitive, so "element type" in lower case does not match and
        // returns null.
        if (string.Compare(strAttName, "Element type") != 0)
          return null;

        return strGARRONOType;
      }
      else if (objValues.GetLength(0) == 1)
      {
        return objValues[0];
      }
      return null;
    }

    /// <summary>
    /// Returns the attribute value formated as string
    /// </summary>
    /// <param name="strAttName"></param>
    /// <param name="strGARRONOType"></param>
    /// <param name="varValue"></param>
    /// <param name="ff"></param>
    /// <returns></returns>
    public string formatAttributeValue(string strAttName, string strGARRONOType, object varValue, FormatFor ff)
    {
      // The checks run in order and the first match wins. For example, a null value shows as "X"
      // even for "Thickness", and a material or section shows the string read from its Name
      // property.
      string result = string.Empty;
      if (varValue == null)
        result = "X";
      else if (varValue is IGREXMaterial || varValue is IGREXSection)
        result = PropertyUtils.GetPropertyValue<string>(varValue, "Name");
      else if (varValue is string)
        result = System.Convert.ToString(varValue);
      else if (varValue is Int32)
        result = varValue.ToString();
      else if (varValue is double)
      {
        // Only "Thickness" is formatted as a length in the document's units, and the document
        // comes from the static RevitLinkUtils.App, not this instance's App. Every other double
        // uses Convert.ToString with the current culture.
        if (strAttName == "Thickness")
          result = AsUtils.FormatLength((double)varValue, RevitLinkUtils.getActiveDocument(RevitLinkUtils.App));
        else
          result = System.Convert.ToString(varValue);
      }
      else if (varValue is bool)
        result = (bool)varValue ? "true" : "false";
      else if (ff == FormatFor.ffValue && string.Compare(strAttName, "Efforts...") == 0)
          result = string.Empty;

      // A value of any type not matched above, including the "Efforts..." case, leaves result as
      // the empty string.
      return result;
    }

    /// <summary>
    /// Returns the resource identifier for the bitmap that should be displayed for a given attribute.
    /// </summary>
    /// <param name="strAttName"></param>
    /// <param name="strGARRONOType"></param>
    /// <param name="abt"></param>
    /// <returns></returns>
    public int getBMPResIDForAtt(string strAttName, string strGARRONOType, AttBitmapType abt)
    {
      // A null name or type returns a raw 0 that is not translated. Every other path, including
      // the fall-through defaults, returns TranslateResourceId of some number, and that number is
      // 0 when no case set one.
      if (strAttName == null || strGARRONOType == null)
        return 0;

      int resourceId = 0;

      // "Element type" skips this block, so its abtIncompatible state reaches the per-type _INCOMP
      // bitmap. Every other attribute in an unsupported or incompatible state returns here, and
      // incompatible reuses the plain unsupported bitmap.
      if (strAttName.CompareTo("Element type") != 0)
      {
        switch (abt)
        {
          case AttBitmapType.abtIncompatible:
            resourceId = TIDB_ATT_UNSUPPORTED;
            return SyncResWrap.TranslateResourceId(resourceId);
          case AttBitmapType.abtUnsupported:
            resourceId = TIDB_ATT_UNSUPPORTED;
            return SyncResWrap.TranslateResourceId(resourceId);
          case AttBitmapType.abtUnsupportedHostApp:
            resourceId = TIDB_ATT_UNSUPPORTED_HOSTAPP;
            return SyncResWrap.TranslateResourceId(resourceId);
          case AttBitmapType.abtUnsupportedFile:
            resourceId = TIDB_ATT_UNSUPPORTED_FILE;
            return SyncResWrap.TranslateResourceId(resourceId);
          default:
            break;
        }
      }

      // Example: ("Efforts...", "GARRONOBeam", abtFile) breaks out of the first switch and returns
      // the translated TIDB_ATT_LOADS_FILE (1003).
      if (strAttName.CompareTo("Efforts...") == 0)
      {
        switch (abt)
        {
          case AttBitmapType.abtHostApp:
            resourceId = TIDB_ATT_LOADS_HOSTAPP;
            return SyncResWrap.TranslateResourceId(resourceId);
          case AttBitmapType.abtFile:
            resourceId = TIDB_ATT_LOADS_FILE;
            return SyncResWrap.TranslateResourceId(resourceId);
          case AttBitmapType.abtIdent:
            resourceId = TIDB_ATT_LOADS_IDENT;
            return SyncResWrap.TranslateResourceId(resourceId);
          case AttBitmapType.abtModified:
            resourceId = TIDB_ATT_LOADS_MODIFIED;
            return SyncResWrap.TranslateResourceId(resourceId);
          default:
            // An AttBitmapType value not listed above translates resource 0.
            return SyncResWrap.TranslateResourceId(resourceId);
        }
      }

      // The two release attributes and "Connection parameters" share one set of bitmaps.
      if (strAttName.CompareTo("ReleaseStart") == 0 || strAttName.CompareTo("ReleaseEnd") == 0 || strAttName.CompareTo("Connection parameters") == 0)
      {
        switch (abt)
        {
          case AttBitmapType.abtHostApp:
            resourceId = TIDB_ATT_TORSOR_HOSTAPP;
            return SyncResWrap.TranslateResourceId(resourceId);
          case AttBitmapType.abtFile:
            resourceId = TIDB_ATT_TORSOR_FILE;
            return SyncResWrap.TranslateResourceId(resourceId);
          case AttBitmapType.abtIdent:
            resourceId = TIDB_ATT_TORSOR_IDENT;
            return SyncResWrap.TranslateResourceId(resourceId);
          case AttBitmapType.abtModified:
            resourceId = TIDB_ATT_TORSOR_MODIFIED;
            return SyncResWrap.TranslateResourceId(resourceId);
          default:
            return SyncResWrap.TranslateResourceId(resourceId);
        }
      }

      // Here the type string, not the attribute, chooses the bitmap group; the checks are
      // case-sensitive exact matches.
      if (string.Compare(strAttName, "Element type") == 0)
      {
        if (string.Compare(strGARRONOType, "GARRONOColumn") == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              resourceId = TIDB_ELEMENTTYPE_COLUMN_HOSTAPP;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtFile:
              resourceId = TIDB_ELEMENTTYPE_COLUMN_FILE;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              resourceId = TIDB_ELEMENTTYPE_COLUMN;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIncompatible:
              resourceId = TIDB_ELEMENTTYPE_COLUMN_INCOMP;
              return SyncResWrap.TranslateResourceId(resourceId);
            default:
              return SyncResWrap.TranslateResourceId(resourceId);
          }
        }
        else if (string.Compare(strGARRONOType, "GARRONOBeam") == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              resourceId = TIDB_ELEMENTTYPE_BEAM_HOSTAPP;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtFile:
              resourceId = TIDB_ELEMENTTYPE_BEAM_FILE;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              resourceId = TIDB_ELEMENTTYPE_BEAM;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIncompatible:
              resourceId = TIDB_ELEMENTTYPE_BEAM_INCOMP;
              return SyncResWrap.TranslateResourceId(resourceId);
            default:
              return SyncResWrap.TranslateResourceId(resourceId);
          }
        }
        else if (string.Compare(strGARRONOType, "GARRONOSlab") == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              resourceId = TIDB_ELEMENTTYPE_SLAB_HOSTAPP;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtFile:
              resourceId = TIDB_ELEMENTTYPE_SLAB_FILE;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              resourceId = TIDB_ELEMENTTYPE_SLAB;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIncompatible:
              resourceId = TIDB_ELEMENTTYPE_SLAB_INCOMP;
              return SyncResWrap.TranslateResourceId(resourceId);
            default:
              return SyncResWrap.TranslateResourceId(resourceId);
          }
        }
        else if (string.Compare(strGARRONOType, "GARRONOPlate") == 0)
        {
          // Plates have no bitmaps of their own and reuse the slab group for every state.
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              resourceId = TIDB_ELEMENTTYPE_SLAB_HOSTAPP;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtFile:
              resourceId = TIDB_ELEMENTTYPE_SLAB_FILE;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              resourceId = TIDB_ELEMENTTYPE_SLAB;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIncompatible:
              resourceId = TIDB_ELEMENTTYPE_SLAB_INCOMP;
              return SyncResWrap.TranslateResourceId(resourceId);
            default:
              return SyncResWrap.TranslateResourceId(resourceId);
          }
        }
        else if (string.Compare(strGARRONOType, "GARRONOWall") == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              resourceId = TIDB_ELEMENTTYPE_WALL_HOSTAPP;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtFile:
              resourceId = TIDB_ELEMENTTYPE_WALL_FILE;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              resourceId = TIDB_ELEMENTTYPE_WALL;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIncompatible:
              resourceId = TIDB_ELEMENTTYPE_WALL_INCOMP;
              return SyncResWrap.TranslateResourceId(resourceId);
            default:
              return SyncResWrap.TranslateResourceId(resourceId);
          }
        }
        else if (string.Compare(strGARRONOType, "GARRONOFootingI") == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              resourceId = TIDB_ELEMENTTYPE_FOOTINGI_HOSTAPP;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtFile:
              resourceId = TIDB_ELEMENTTYPE_FOOTINGI_FILE;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              resourceId = TIDB_ELEMENTTYPE_FOOTINGI;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIncompatible:
              resourceId = TIDB_ELEMENTTYPE_FOOTINGI_INCOMP;
              return SyncResWrap.TranslateResourceId(resourceId);
            default:
              return SyncResWrap.TranslateResourceId(resourceId);
          }
        }
        else if (string.Compare(strGARRONOType, "GARRONOFootingC") == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              resourceId = TIDB_ELEMENTTYPE_FOOTINGC_HOSTAPP;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtFile:
              resourceId = TIDB_ELEMENTTYPE_FOOTINGC_FILE;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              resourceId = TIDB_ELEMENTTYPE_FOOTINGC;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIncompatible:
              resourceId = TIDB_ELEMENTTYPE_FOOTINGC_INCOMP;
              return SyncResWrap.TranslateResourceId(resourceId);
            default:
              return SyncResWrap.TranslateResourceId(resourceId);
          }
        }

        else if (string.Compare(strGARRONOType, GARRONO_TYPE_GRID) == 0)
        {
          switch (abt)
          {
            case AttBitmapType.abtHostApp:
              resourceId = TIDB_ELEMENTTYPE_GRID_HOSTAPP;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtFile:
              resourceId = TIDB_ELEMENTTYPE_GRID_FILE;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              resourceId = TIDB_ELEMENTTYPE_GRID;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtIncompatible:
              resourceId = TIDB_ELEMENTTYPE_GRID_INCOMP;
              return SyncResWrap.TranslateResourceId(resourceId);
            default:
              return SyncResWrap.TranslateResourceId(resourceId);
          }
        }
        else if (string.Compare(strGARRONOType, "GARRONOModel") == 0)
        {
          // A model has a bitmap only for abtIdent and abtModified; all its other states translate
          // 0.
          switch (abt)
          {
            case AttBitmapType.abtIdent:
            case AttBitmapType.abtModified:
              resourceId = TIDB_ELEMENTTYPE_MODEL;
              return SyncResWrap.TranslateResourceId(resourceId);
            case AttBitmapType.abtHostApp:
            case AttBitmapType.abtIncompatible:
            default:
              return SyncResWrap.TranslateResourceId(resourceId);
          }
        }
        else if (string.Compare(strGARRONOType, "GARRONOMaterial") == 0)
        {
          // Materials, levels, nodes and joints show one bitmap whatever the state.
          resourceId = TIDB_ELEMENTTYPE_MATERIAL;
          return SyncResWrap.TranslateResourceId(resourceId);
        }
        else if (string.Compare(strGARRONOType, "GARRONOLevel") == 0)
        {
          resourceId = TIDB_ELEMENTTYPE_LEVEL;
          return SyncResWrap.TranslateResourceId(resourceId);
        }
        else if (string.Compare(strGARRONOType, "GARRONONode") == 0)
        {
          resourceId = TIDB_ELEMENTTYPE_NODE;
          return SyncResWrap.TranslateResourceId(resourceId);
        }
        else if (string.Compare(strGARRONOType, "GARRONOJoint") == 0)
        {
          resourceId = TIDB_ELEMENTTYPE_JOINT;
          return SyncResWrap.TranslateResourceId(resourceId);
        }
      }

      // Only two kinds of call reach this switch: "Element type" with a type string not matched
      // above, and attributes with no special bitmaps. For the second kind, the unsupported states
      // have already returned in the first switch, so here they get the default translated 0.
      switch (abt)
      {
        case AttBitmapType.abtUnsupported:
          resourceId = TIDB_ATT_UNSUPPORTED;
          return SyncResWrap.TranslateResourceId(resourceId);
        case AttBitmapType.abtUnsupportedHostApp:
          resourceId = TIDB_ATT_UNSUPPORTED_HOSTAPP;
          return SyncResWrap.TranslateResourceId(resourceId);
        case AttBitmapType.abtUnsupportedFile:
          resourceId = TIDB_ATT_UNSUPPORTED_FILE;
          return SyncResWrap.TranslateResourceId(resourceId);
        default:
          return SyncResWrap.TranslateResourceId(resourceId);
      }
    }

    /// <summary>
    /// Returns an array with identifiers for all possible bitmaps for an attribute
    /// </summary>
    /// <param name="strAttName"></param>
    /// <returns></returns>
    public object getAllBMPResIDsForAtt(string strAttName)
    {
      // The summary promises every possible bitmap for the attribute, so a new ID returned by
      // getBMPResIDForAtt for an attribute belongs in that attribute's list here as well.
      bool bFound = false;
      var varIDs = new ArrayList();

      // These special bitmaps should be displayed for all attributes
      varIDs.Add(TIDB_ATT_UNSUPPORTED);
      // These three entries are added for every attribute, but they are returned only if one of
      // the named attribute blocks below also matches.
      varIDs.Add(TIDB_ATT_UNSUPPORTED_HOSTAPP);
      varIDs.Add(TIDB_ATT_UNSUPPORTED_FILE);

      // The names tested below are distinct, so at most one block runs. Example: "Efforts..."
      // yields 7 IDs, the 3 unsupported ones plus 4 loads IDs.
      if (string.Compare(strAttName, "Efforts...") == 0)
      {
        varIDs.Add(TIDB_ATT_LOADS_HOSTAPP);
        varIDs.Add(TIDB_ATT_LOADS_FILE);
        varIDs.Add(TIDB_ATT_LOADS_IDENT);
        varIDs.Add(TIDB_ATT_LOADS_MODIFIED);
        bFound = true;
      }

      if (string.Compare(strAttName, "ReleaseStart") == 0 || string.Compare(strAttName, "ReleaseEnd") == 0 || string.Compare(strAttName, "Connection parameters") == 0)
      {
        varIDs.Add(TIDB_ATT_TORSOR_HOSTAPP);
        varIDs.Add(TIDB_ATT_TORSOR_FILE);
        varIDs.Add(TIDB_ATT_TORSOR_IDENT);
        varIDs.Add(TIDB_ATT_TORSOR_MODIFIED);
        bFound = true;
      }

      if (string.Compare(strAttName, "Element type") == 0)
      {
        // COLUMNS
        varIDs.Add(TIDB_ELEMENTTYPE_COLUMN);
        varIDs.Add(TIDB_ELEMENTTYPE_COLUMN_FILE);
        varIDs.Add(TIDB_ELEMENTTYPE_COLUMN_HOSTAPP);
        varIDs.Add(TIDB_ELEMENTTYPE_COLUMN_INCOMP);
        // BEAMS
        varIDs.Add(TIDB_ELEMENTTYPE_BEAM);
        varIDs.Add(TIDB_ELEMENTTYPE_BEAM_FILE);
        varIDs.Add(TIDB_ELEMENTTYPE_BEAM_HOSTAPP);
        varIDs.Add(TIDB_ELEMENTTYPE_BEAM_INCOMP);
        // SLABS
        varIDs.Add(TIDB_ELEMENTTYPE_SLAB);
        varIDs.Add(TIDB_ELEMENTTYPE_SLAB_FILE);
        varIDs.Add(TIDB_ELEMENTTYPE_SLAB_HOSTAPP);
        varIDs.Add(TIDB_ELEMENTTYPE_SLAB_INCOMP);
        // WALLS
        varIDs.Add(TIDB_ELEMENTTYPE_WALL);
        varIDs.Add(TIDB_ELEMENTTYPE_WALL_FILE);
        varIDs.Add(TIDB_ELEMENTTYPE_WALL_HOSTAPP);
        varIDs.Add(TIDB_ELEMENTTYPE_WALL_INCOMP);
        // FootingI
        varIDs.Add(TIDB_ELEMENTTYPE_FOOTINGI);
        varIDs.Add(TIDB_ELEMENTTYPE_FOOTINGI_FILE);
        varIDs.Add(TIDB_ELEMENTTYPE_FOOTINGI_HOSTAPP);
        varIDs.Add(TIDB_ELEMENTTYPE_FOOTINGI_INCOMP);
        // FootingC
        varIDs.Add(TIDB_ELEMENTTYPE_FOOTINGC);
        varIDs.Add(TIDB_ELEMENTTYPE_FOOTINGC_FILE);
        varIDs.Add(TIDB_ELEMENTTYPE_FOOTINGC_HOSTAPP);
        varIDs.Add(TIDB_ELEMENTTYPE_FOOTINGC_INCOMP);
        // LOADS
        varIDs.Add(TIDB_ATT_LOADS_HOSTAPP);
        varIDs.Add(TIDB_ATT_LOADS_FILE);
        varIDs.Add(TIDB_ATT_LOADS_IDENT);
        varIDs.Add(TIDB_ATT_LOADS_MODIFIED);

        varIDs.Add(TIDB_ELEMENTTYPE_MODEL);
        varIDs.Add(TIDB_ELEMENTTYPE_MATERIAL);
        varIDs.Add(TIDB_ELEMENTTYPE_LEVEL);
        varIDs.Add(TIDB_ELEMENTTYPE_NODE);

        varIDs.Add(TIDB_ATT_LOADS_MODIFIED);
        varIDs.Add(TIDB_ELEMENTTYPE_JOINT);

        // GRIDS
        varIDs.Add(TIDB_ELEMENTTYPE_GRID);
        varIDs.Add(TIDB_ELEMENTTYPE_GRID_FILE);
        varIDs.Add(TIDB_ELEMENTTYPE_GRID_HOSTAPP);
        varIDs.Add(TIDB_ELEMENTTYPE_GRID_INCOMP);

        bFound = true;
      }

      // Attributes shown as strings, such as "Thickness", get null rather than a list of only the
      // three unsupported IDs.
      if (!bFound) return null;

      var varBitmaps = new ArrayList();

      for (int i = 0; i < varIDs.Count; i++)
      {
        // The constants were boxed as int, so unboxing with (int) succeeds.
        int n = (int)varIDs[i];
        varBitmaps.Add(SyncResWrap.TranslateResourceId(n));
      }

      // ToArray(typeof(Int32)) produces a typed int array instead of an object array.
      return varBitmaps.ToArray(typeof(Int32));
    }

    /// <summary>
    /// Returns the resource ID of the bitmap that will be displayed for the specified attributes
    /// </summary>
    /// <param name="strGARRONOType"></param>
    /// <returns></returns>
    public int getBMPResIDForTypeAtts(string strGARRONOType)
    {
      // Plates, models, materials and any unknown type fall through to a raw 0, which is not
      // translated.
      if (string.Compare(strGARRONOType, "GARRONOColumn") == 0)
        return SyncResWrap.TranslateResourceId(TIDB_SYNC_COLUMN_ATTRIBUTES);
      else if (string.Compare(strGARRONOType, "GARRONOBeam") == 0)
        return SyncResWrap.TranslateResourceId(TIDB_SYNC_BEAM_ATTRIBUTES);
      else if (string.Compare(strGARRONOType, "GARRONOWall") == 0)
        return SyncResWrap.TranslateResourceId(TIDB_SYNC_WALL_ATTRIBUTES);
      else if (string.Compare(strGARRONOType, "GARRONOSlab") == 0)
        return SyncResWrap.TranslateResourceId(TIDB_SYNC_SLAB_ATTRIBUTES);
      else if (string.Compare(strGARRONOType, "GARRONOFootingC") == 0)
        return SyncResWrap.TranslateResourceId(TIDB_SYNC_FOOTINGC_ATTRIBUTES);
      else if (string.Compare(strGARRONOType, "GARRONOFootingI") == 0)
        return SyncResWrap.TranslateResourceId(TIDB_SYNC_FOOTINGI_ATTRIBUTES);
      else if (string.Compare(strGARRONOType, GARRONO_TYPE_GRID) == 0)
        return SyncResWrap.TranslateResourceId(TIDB_SYNC_GRID_ATTRIBUTES);

      return 0;
    }

    /// <summary>
    /// Returns the resource instance handle of the dll
    /// </summary>
    /// <returns></returns>
    public IntPtr getResourceHandle()
    {
      // Gives the native resource module handle to the caller, which pairs it with the translated
      // IDs returned by the bitmap methods above.
      return SyncResWrap.GetResourceModuleHandle();
    }

    /// <summary>
    /// Returns the display type of the attribute
    /// </summary>
    /// <param name="strAttName"></param>
    /// <returns></returns>
    public AttDisplayType getAttDisplayType(string strAttName)
    {
      // A null name is treated as a bitmap attribute, not a string attribute.
      if (strAttName == null)
        return AttDisplayType.adtBMP;

      // These five names are the ones that have bitmap branches in getBMPResIDForAtt; any other
      // name is shown as text from formatAttributeValue.
      if (strAttName.CompareTo("Element type") == 0 ||
          strAttName.CompareTo("Efforts...") == 0 ||
          strAttName.CompareTo("ReleaseStart") == 0 ||
          strAttName.CompareTo("ReleaseEnd") == 0 ||
          strAttName.CompareTo("Connection parameters") == 0)
      {
        return AttDisplayType.adtBMP;
      }

      return AttDisplayType.adtString;
    }

    /// <summary>
    /// Returns true if the values are found to be incompatible
    /// </summary>
    /// <param name="attributeName"></param>
    /// <param name="strGARRONOType"></param>
    /// <param name="varHostAppValue"></param>
    /// <param name="varFileValue"></param>
    /// <returns></returns>
    public bool areAttValuesIncompatible(string attributeName, string strGARRONOType, object varHostAppValue, object varFileValue)
    {
      // Only the "Type" attribute can be incompatible, and only the host value is checked: its
      // string form must contain the localized S101 text, with a null host value converting to an
      // empty string. The file value is not read, and a null attributeName throws.
      if (attributeName.CompareTo("Type") == 0 && System.Convert.ToString(varHostAppValue).Contains(ResourceManager.GetString("S101")))
        return true;

      return false;
    }
    #endregion

    #region Read

    /// <summary>
    /// The result depends on the model set through the Model setter, because _currentModel is
    /// passed to AttributeGetter. A descriptor of any other type gives null.
    /// </summary>
    public object evaluateAttribute(object obj, object attributeDescriptor)
    {
      if (obj == null || attributeDescriptor == null)
        return null;

      if (attributeDescriptor is IGRTCSyncALDENORAttDesc)
        return AttributeGetter.GetValue((attributeDescriptor as IGRTCSyncALDENORAttDesc).InternalAttName, obj, _currentModel);

      return null;
    }

    #endregion

    #region Misc

    /// <summary>
    /// Returns the model built in BuildAppHostModel
    /// </summary>
    /// <returns></returns>
    public object getHostAppModel()
    {
      // This stays null until BuildAppHostModel has run.
      return _aldenorHostModel;
    }

    /// <summary>
    /// Called when the user has double clicked on an object in the grid
    /// </summary>
    /// <param name="obj"></param>
    public void notifyObjectDoubleClicked(object obj)
    {
      // The object's ID is looked up in the stored reference table, and every matching Revit
      // element is selected and then brought into view.
      if (obj == null || !(obj is IGREXObject))
        return;

      List<ElementId> ids = StorageTableUtils.GetReferences((obj as IGREXObject).ID).Select(x => x.ElementId).ToList();

      // An object with no stored references, for example one that exists only in the file, leaves
      // the selection unchanged.
      if (ids.Count == 0)
        return;

      App.ActiveUIDocument.Selection.SetElementIds(ids);
      App.ActiveUIDocument.ShowElements(ids);
    }

    /// <summary>
    /// Called when the dialog bar has been closed
    /// </summary>
    public void notifyDlgBarClosed()
    {
      // The cache and the document events are cleared and the dialog flag is reset before focus is
      // moved, so the next sync starts without state left over from this session.
      RevitCache.ClearAll();

      SyncCommand.IsDialogOpen = false;
      DocumentEvents.Clear();

      // Gives back focus to the main window
      IntPtr mainWindowHandle = Process.GetCurrentProcess().MainWindowHandle;
      // MainWindowHandle is zero when the process has no main window, and in that case focus is
      // left unchanged.
      if (mainWindowHandle != IntPtr.Zero)
        SetForegroundWindow(mainWindowHandle);
    }

    /// <summary>
    /// Notification that the sync dialog will be closed
    /// </summary>
    public void notifyDlgBarWillClose()
    {
    }

    /// <summary>
    /// Called when a set of objects have been clicked and highlighted in a tree control.
    /// </summary>
    /// <param name="hostObjects"></param>
    public void notifyElementsClicked(object hostObjects)
    {
    }

    public void notifyOnBtnHelp()
    {
      // Help is shown with a null argument.
      RevitLinkUtils.ShowHelp(null);
    }

    /// <summary>
    /// Get localizable names for objects displayed in the synchronization report dialog.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    public string getReportElementName(object obj)
    {
      if (obj is IGREXMember)
      {
        var member = (IGREXMember)obj;
        // Example: a member named "Beam" with Number 12 is reported as "Beam 12"; any non-member
        // object gets an empty name.
        return member.Name + " " + member.Number.ToString();
      }

      return string.Empty;
    }

    #endregion

    #region Write

    /// <summary>
    /// Called to log all the changes for the specified objects.
    /// </summary>
    /// <param name="hostObjects"></param>
    /// <param name="fileObjects"></param>
    /// <param name="changeTypes"></param>
    /// <param name="acceptedAttributes"></param>
    /// <param name="outObjects"></param>
    /// <param name="returnValues"></param>
    public void applyAllChanges(object hostObjects, object fileObjects, object changeTypes, object acceptedAttributes, out object outObjects, out object returnValues)
    {
      // Both outputs stay null if any input is null. The four inputs are parallel arrays indexed
      // by change position, and the three object arrays must be at least as long as changeTypes or
      // indexing throws.
      outObjects = null;
      returnValues = null;

      if (hostObjects == null || fileObjects == null || changeTypes == null || acceptedAttributes == null)
        return;

      int[] changeTypesArray = (int[])changeTypes;
      object[] hostObjectsArray = (object[])hostObjects;
      object[] fileObjectsArray = (object[])fileObjects;
      object[] acceptedAttributesArray = (object[])acceptedAttributes;

      var outObjectsArray = new List<object>();
      var returnValuesArray = new List<int>();

      var attributesManualResolveList = new List<object>();
      // The first pass only collects objects for the later Resolve request: every created file
      // object, and every modified file object whose accepted attributes include "Type".
      for (int i = 0; i < changeTypesArray.Length; ++i)
      {
        ChangeType changeType = (ChangeType)changeTypesArray[i];
        if (changeType == ChangeType.ctCreation)
        {
          attributesManualResolveList.Add(fileObjectsArray[i]);
        }
        else if (changeType == ChangeType.ctModification)
        {
          var attributesListArray = (string[])acceptedAttributesArray[i];
          foreach (var item in attributesListArray)
          {
            if (item.Equals("Type"))
            {
              attributesManualResolveList.Add(fileObjectsArray[i]);
            }
          }
        }
      }

      // All requests for this batch are pushed between Lock and Unlock, in this order: the three
      // storage requests, one request per change, and Resolve last.
      Manager.Lock();

      // This will force an update of the storage in AS, if there are any changes to be made
      if (changeTypesArray.Length != 0)
      {
        // These three requests are queued only when at least one change was passed in.
        Manager.Push(RequestId.PrepareStorage, null);
        Manager.Push(RequestId.SaveStorage, null);
        Manager.Push(RequestId.SyncUpdate, null);
      }

      for (int i = 0; i < changeTypesArray.Length; ++i)
      {
        // A change type not handled below adds nothing to either output, so the outputs can be
        // shorter than the input arrays and their indexes then no longer line up.
        switch ((ChangeType)changeTypesArray[i])
        {
          case ChangeType.ctCreation:
            Manager.Push(RequestId.Create, null, fileObjectsArray[i]);
            // The file object itself is reported back because the host element is not built here;
            // the Create request only queues that work.
            outObjectsArray.Add(fileObjectsArray[i]);
            // Each 0 records only that a request was queued, not whether it later succeeded.
            returnValuesArray.Add(0);
            break;

          case ChangeType.ctModification:
            Manager.Push(RequestId.Update, hostObjectsArray[i], fileObjectsArray[i], acceptedAttributesArray[i]);
            outObjectsArray.Add(hostObjectsArray[i]);
            returnValuesArray.Add(0);
            break;

          case ChangeType.ctRemoval:
            Manager.Push(RequestId.Delete, hostObjectsArray[i]);
            // A removal reports null because no host object remains.
            outObjectsArray.Add(null);
            returnValuesArray.Add(0);
            break;

          default:
            break;
        }
      }

      // Resolve is pushed after every create and update request, so it is queued behind them.
      if (attributesManualResolveList.Count > 0)
        Manager.Push(RequestId.Resolve, attributesManualResolveList.ToArray());

      Manager.Unlock();

      // Both outputs hold one entry per handled change, in input order.
      outObjects = outObjectsArray.ToArray();
      returnValues = returnValuesArray.ToArray();
    }

    /// <summary>
    /// Attempts to modify the specified host object such that the attributes specified in the acceptedAttributes array 
    /// have the same values as the specified file object. 
    /// </summary>
    /// <param name="hostObject"></param>
    /// <param name="fileObject"></param>
    /// <param name="acceptedAttributes"></param>
    /// <param name="forceModifications"></param>
    /// <returns></returns>
    public string applyObjectModifications(object hostObject, object fileObject, object acceptedAttributes, bool forceModifications)
    {
      // The method returns null when an input is invalid or no stored reference exists, and an
      // empty string on success.
      if (hostObject == null || fileObject == null || acceptedAttributes == null ||
      !(hostObject is IGREXObject) || !(fileObject is IGREXObject))
        return null;

      var doc = RevitLinkUtils.getActiveDocument(App);
      var attributes = (string[])acceptedAttributes;

      var references = StorageTableUtils.GetReferences((hostObject as IGREXObject).ID);

      if (references.Count == 0)
        return null;

      bool success = true;
      // The element kind is taken from the first reference only, but AttributeSetter receives the
      // full reference list.
      var element = doc.GetElement(references.FirstOrDefault());
      // An old plate is converted in its own transaction, and the accepted attribute list is not
      // applied to it.
      if (element.IsOldSteelPlate())
      {
        success &= TransactionManager.StartAndCommit(doc, ResourceManager.GetString("S128"), () => RevitPlateObsolete.ConvertOldPlateToASPlate(doc, fileObject as IGREXPlate, element, App), null);
        return success ? string.Empty : null;
      }
      else if (fileObject is IGREXJoint)   // Transactions should be splitted, attribute by attribute
      {
        // Each joint attribute runs in its own StartAndCommit call. Success is ANDed, so one false
        // makes the method return null even though the loop continues and the remaining attributes
        // still run.
        foreach (var attributeName in attributes)
        {
          success &= TransactionManager.StartAndCommit(doc, ResourceManager.GetString("S123"), () => AttributeSetter.SetValue(attributeName, fileObject as IGREXObject, hostObject as IGREXObject, references, App), null);
        }
      }
      else
      {
        // All attributes share one transaction here. Because &= always evaluates its right side,
        // SetValue is still called for every attribute after one of them fails.
        success &= TransactionManager.StartAndCommit(doc, ResourceManager.GetString("S123"), () =>
        {
          bool result = true;
          foreach (var attributeName in attributes)
            result &= AttributeSetter.SetValue(attributeName, fileObject as IGREXObject, hostObject as IGREXObject, references, App);
          return result;
        }, null);
      }

      // Returns an empty string on success, null otherwise.
      return success ? string.Empty : null;
    }

    /// <summary>
    /// Attempts to create a host object that corresponds to the specified file object.
    /// </summary>
    /// <param name="fileObject"></param>
    /// <returns></returns>
    public object applyObjectCreation(object fileObject)
    {
      // The method returns whatever StartAndCommit gives back from the lambda, which is the
      // importer's result for the element.
      if (fileObject == null)
        return null;

      return TransactionManager.StartAndCommit(RevitLinkUtils.getActiveDocument(App), ResourceManager.GetString("S122"), () =>
        {
          if (fileObject is IGREXMember)
          {
            var member = fileObject as IGREXMember;
            var material = RevitLinkUtils.TryCatch(() => member.Material);

            // A member's material is registered and saved to Revit before import when it is not
            // already known by name, so the imported element can use it.
            if (RevitMaterials.GetByKey(((IGREXMaterial)material).Name) == null)
            {
              RevitMaterials.SetFromALDENOR(new List<IGREXObject> { (IGREXObject)material });
              RevitMaterials.SaveToRevit(App);
            }
          }

          var importer = new Importer(false);
          // This is a static property shared by all Importer instances. It must be set before
          // ImportElement so the import sees the map computed by the last Model assignment.
          Importer.PointsOnCreatedObjectsMap = _pointsOnCreatedObjectsMap;
          return importer.ImportElement(fileObject as IGREXObject, App, true);
        }, null);
    }


    /// <summary>
    /// Attempts to remove the corresponding host object.
    /// </summary>
    /// <param name="hostObject"></param>
    /// <param name="forceRemove"></param>
    /// <returns></returns>
    public string applyObjectRemoval(object hostObject, bool forceRemove)
    {
      // Any IGREXObject leads to an empty string return, whether or not any element was found or
      // deleted.
      if (hostObject == null || !(hostObject is IGREXObject))
        return null;


      var doc = RevitLinkUtils.getActiveDocument(App);
      TransactionManager.StartAndCommit(doc, ResourceManager.GetString("S124"), () =>
      {
        var references = StorageTableUtils.GetReferences((hostObject as IGREXObject).ID);
        if (references.Count != 0)
        {
          foreach (var reference in references)
          {
            bool isASElement = false;
            // Subelement references, and elements that carry fabrication data, are deleted through
            // the steel database. Plain elements are deleted with doc.Delete.
            if (reference.IsSubelement())
            {
              isASElement = true;
            }
            else
            {
              var element = doc.GetElement(reference);
              if (element != null)
              {
                if (element.HasFabrication())
                {
                  isASElement = true;
                }
                else
                  doc.Delete(element.Id);
              }
            }

            if (isASElement)
            {
              // Each steel object gets its own FabricationTransaction, which is committed only
              // when a FilerObject is found for the reference; otherwise it is disposed without a
              // commit.
              using (FabricationTransaction tr = new FabricationTransaction(doc, false, ResourceManager.GetString("S124"), true))
              {
                FilerObject dbObj = SteelUtils.GetFilerObject(doc, reference);

                if (dbObj != null)
                {
                  dbObj.DelFromDb();
                  tr.Commit();
                }
              }
            }
          }
        }

        return true;
      }, null);

      // Pending tasks on the document are run after the outer transaction has finished.
      RevitLinkUtils.ExecuteAllTasks(doc);
      return string.Empty;
    }
    #endregion

    #region IGTCSyncFilter Members

    /// <summary>
    /// A value that is not an IGREXModel is ignored and the previous state is kept. An IGREXModel
    /// that is not a GARRONOModel sets _currentModel to null and leaves the ignore list and maps
    /// unchanged.
    /// </summary>
    public object Model
    {
      set
      {
        if (value is IGREXModel)
        {
          _currentModel = value as GARRONOModel;

          if (_currentModel != null)
          {
            // This is a reference comparison. For a model other than the host model, the model is
            // passed to GetIgnoreIds and the joint mapping on Importer is rebuilt; for the host
            // model, null is passed and Importer.AsToRevitMappingData keeps its earlier value.
            // Both branches replace _pointsOnCreatedObjectsMap.
            if (_currentModel != _aldenorHostModel)
            {
              _ignoreIds = RevitLinkUtils.GetIgnoreIds(((object[])((IGREXModel)_currentModel).Objects).Cast<IGREXObject>(), out _pointsOnCreatedObjectsMap, _currentModel);
              Importer.AsToRevitMappingData = RevitLinkUtils.GetJointsCreatedObjectsMap(_currentModel, _ignoreIds);
            }
            else
              _ignoreIds = RevitLinkUtils.GetIgnoreIds(((object[])((IGREXModel)_currentModel).Objects).Cast<IGREXObject>(), out _pointsOnCreatedObjectsMap, null);
          }
        }
      }
    }

    public bool isValid(object pObject)
    {
      // Null objects and objects that are not IGREXObject always pass the filter; only IDs found
      // in _ignoreIds are rejected, using a linear search of the list.
      if (pObject != null && pObject is IGREXObject && _ignoreIds.Contains((pObject as IGREXObject).ID))
        return false;

      return true;
    }

    #endregion
    #endregion

    #region IGRTCHostAppToSyncALDENORLink4 Members

    /// <summary>
    /// Informing Add-in side about GARRONOElements incompatible element during sync
    /// </summary>
    /// <param name="varOutObjects"></param>
    public void informAboutIncompatibleElements(object varOutObjects)
    {
      // Nothing happens for a null array, an empty array, or when no document is active.
      if (varOutObjects == null)
      {
        return;
      }
      var doc = RevitLinkUtils.getActiveDocument(App);

      if (doc == null)
      {
        return;
      }

      object[] outObjectsArray = (object[])varOutObjects;
      if (outObjectsArray.Length > 0)
      {
        // For a saved document in folder D, the report is written to
        // D\IncompatibleSyncElements.txt; an unsaved document writes it to My Documents. The
        // variable directory ends up holding the full file path.
        string path = doc.PathName;
        string directory = doc.PathName;
        if (!String.IsNullOrEmpty(path))
        {
          directory = Path.GetDirectoryName(path);
        }
        else
        {
          directory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
        }
        directory += @"\" + "IncompatibleSyncElements.txt";
        // Any write or lookup failure, including an object that is not an IGREXObject, is
        // reported to the user in a message.
        try
        {
          // StreamWriter with a path replaces any existing file of that name.
          using (StreamWriter sw = new StreamWriter(directory))
          {
            sw.WriteLine("Following elements failed to synchronize:");
            for (int i = 0; i < outObjectsArray.Length; i++)
            {
              // Objects with no stored reference are skipped silently, so the file can list fewer
              // IDs than the number of objects passed in.
              var reference = StorageTableUtils.GetReferences((outObjectsArray[i] as IGREXObject).ID).FirstOrDefault();

              if (reference != null)
              {
                sw.WriteLine("Revit Element ID: " + reference.ElementId);
              }
            }
            MessageBox.Show(ResourceManager.GetString("S127") + directory, ResourceManager.GetString("S100"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message, ResourceManager.GetString("S100"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
      }
    }

    /// <summary>
    /// Refreshes HostApp(AS) model, so only incoming changes are not overwritted
    /// </summary>
    public void RefreshHostAppModel()
    {
      // This pushes the same three storage requests as applyAllChanges, but always, with no check
      // for pending changes.
      Manager.Lock();

      // This will force an update of the storage in AS, if there are any changes to be made
      {
        Manager.Push(RequestId.PrepareStorage, null);
        Manager.Push(RequestId.SaveStorage, null);
        Manager.Push(RequestId.SyncUpdate, null);
      }

      Manager.Unlock();
    }

    public void ResolveUnknownSections(object[] modelObjects)
    {
      // A null array does nothing, and a non-null array is used without checking whether it has
      // any elements.
      if (modelObjects == null)
        return;

      TransactionManager.StartAndCommit(RevitLinkUtils.getActiveDocument(App), ResourceManager.GetString("S126"), () =>
      {
        var fdService = new Autodesk.AdvanceSteelLink.IndexingService.Service(RevitLinkUtils.GetOrCreateUserApplicationPath());
        // The descriptors come from the model objects cast to IGREXObject, so any other element
        // type throws when the sequence is enumerated. Only descriptors left unresolved after the
        // indexing-service lookup reach the dialog.
        FamilyDescriptorArray unresolved = FamilyMappingUtils.Instance.ResolveDescriptors(fdService, new ProfileDataProvider(), RevitLinkUtils.getActiveDocument(App), RevitLinkUtils.GetDescriptors(modelObjects.Cast<IGREXObject>()));
        if (unresolved.Any())
        {
          // The mapping dialog is shown modally while the transaction callback is still running,
          // and the callback returns true whether or not the user resolves anything.
          using (ImportMappingDlg dlg = new ImportMappingDlg(unresolved, App))
            dlg.ShowDialog();
        }
        return true;
      }, null);
    }
    #endregion
  }
}
