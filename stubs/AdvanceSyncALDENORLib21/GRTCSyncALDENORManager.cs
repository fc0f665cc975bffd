/*
 * Working replacement of the synchronization manager COM library (AdvanceSyncALDENORLib21), which
 * cannot be had here. The manager joins the host's link with the synchronization window: it keeps
 * what the host sets on it, opens the window, loads the exchange file, pairs its objects with
 * those of the host model by id, gives each element and attribute its status, answers the
 * window's calls from that comparison and hands the changes the user accepted back to the link.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using ADVANCEEXCHANGEMODELLib21;
using AdvanceALDENORInterface21;

namespace AdvanceSyncALDENORLib21
{
    public class GRTCSyncALDENORManager : IGRTCSyncALDENORManager
    {
        /// <summary>
        /// The version of the window's interface this manager speaks (IGTCSyncUI.IsVersionCompatible).
        /// </summary>
        private const int UIVersion = 1;
        private const string AllElements = "All elements";

        /// <summary>
        /// The accepted attributes of each exchange file ("id|attribute"), kept between runs of the
        /// window in this session and restored on load.
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> s_accepted = new Dictionary<string, HashSet<string>>();

        private IGRTCHostAppToSyncALDENORLink _link;
        private readonly List<GRTCSyncGTCGREXTypeDesc> _typeDescs = new List<GRTCSyncGTCGREXTypeDesc>();
        private TALLAVANSyncALDENORElementArray _elements = new TALLAVANSyncALDENORElementArray();
        private dynamic _ui;

        private string _fileName = "";
        private string _hostAppFilePath = "";
        private string _hostAppName = "";
        private string _hostAppModelName = "";
        private string _attElementTypeName = "";
        private readonly string[] _torsorNames = { "Fx", "Fy", "Fz", "Mx", "My", "Mz" };
        private bool _usedFromRevit;
        private ushort _language = 1033;

        #region Set up by the host

        public void setHostAppLink(IGRTCHostAppToSyncALDENORLink pLink) { _link = pLink; }
        public void setALDENORFilePath(string strALDENORFilePath) { _fileName = strALDENORFilePath; }
        public void setHostAppFilePath(string strName) { _hostAppFilePath = strName; }
        public void setAttElementTypeName(string strName) { _attElementTypeName = strName; }
        public void setAttTorsorFxName(string strName) { _torsorNames[0] = strName; }
        public void setAttTorsorFyName(string strName) { _torsorNames[1] = strName; }
        public void setAttTorsorFzName(string strName) { _torsorNames[2] = strName; }
        public void setAttTorsorMxName(string strName) { _torsorNames[3] = strName; }
        public void setAttTorsorMyName(string strName) { _torsorNames[4] = strName; }
        public void setAttTorsorMzName(string strName) { _torsorNames[5] = strName; }
        public void addGARRONOTypeDesc(GRTCSyncGTCGREXTypeDesc pDesc) { _typeDescs.Add(pDesc); }
        public void setIsUsedFromRevit(bool bUsed) { _usedFromRevit = bUsed; }
        public void setHostAppName(string strName) { _hostAppName = strName; }
        public void setLanguage(ushort nLanguage) { _language = nLanguage; }
        public void setHostAppModelName(string strName) { _hostAppModelName = strName; }

        // Nothing here tells the efforts or the storey's level apart by their names, and the
        // window is shown the one way it has: these settings are taken and not kept.
        public void setAttEffortsName(string strName) { }
        public void setAttLevelStoreyName(string strName) { }
        public void setDialogBarModal(bool bModal) { }

        // The reserved slots of the COM interface: no call reaches them.
        void IGRTCSyncALDENORManager._VtblGap1_1() { }
        void IGRTCSyncALDENORManager._VtblGap2_5() { }
        void IGRTCSyncALDENORManager._VtblGap3_1() { }
        void IGRTCSyncALDENORManager._VtblGap4_8() { }
        void IGRTCSyncALDENORManager._VtblGap5_35() { }
        void IGRTCSyncALDENORManager._VtblGap6_3() { }

        #endregion

        #region The window

        /// <summary>
        /// Creates the window by its class name, as COM activation does, from the assembly beside
        /// this one, and shows it without waiting; varAtt is the handle of the host's main window.
        /// </summary>
        public void initSynchronisation(object varAtt)
        {
            string folder = Path.GetDirectoryName(typeof(GRTCSyncALDENORManager).Assembly.Location);
            Assembly uiAssembly = Assembly.LoadFrom(Path.Combine(folder, "AdvanceSyncGTCUI21.dll"));
            dynamic ui = Activator.CreateInstance(uiAssembly.GetType("AdvanceSyncGTCUI21.ALDENORSyncUI", true));

            int nIsCompatible;
            ui.IsVersionCompatible(UIVersion, out nIsCompatible);
            if (nIsCompatible == 0)
                return;

            ui.Initialize(new IntPtr(Convert.ToInt64(varAtt)), (IGRTCSyncALDENORManager)this);
            ui.ShowWindow(true);
            _ui = ui;
        }

        public void Update()
        {
            if (_ui != null)
                _ui.Update();
        }

        public void Close()
        {
            if (_ui != null)
                _ui.Close();
        }

        /// <summary>
        /// The window has closed: it is let go, and the host is told.
        /// </summary>
        public void notifyDlgBarClosed()
        {
            _ui = null;
            _link.notifyDlgBarClosed();
        }

        public bool isUsedFromRevit()
        {
            return _usedFromRevit;
        }

        public void RefreshHostAppModel()
        {
            ((IGRTCHostAppToSyncALDENORLink5)_link).RefreshHostAppModel();
        }

        public void notifyElementDoubleClicked(TALLAVANSyncALDENORElement element)
        {
            _link.notifyObjectDoubleClicked(element.HostObject ?? element.FileObject);
        }

        /// <summary>
        /// The prompt of the id in the host's language, read from Prompts.xml beside this assembly.
        /// </summary>
        public string getUserString(int nId)
        {
            string folder = Path.GetDirectoryName(typeof(GRTCSyncALDENORManager).Assembly.Location);
            string language = new CultureInfo(_language).ThreeLetterWindowsLanguageName;
            string prompt;
            new PromptsXML().getPrompt(Path.Combine(folder, "Prompts.xml"), nId, language, out prompt);
            return prompt;
        }

        #endregion

        #region The comparison

        /// <summary>
        /// Loads the exchange file, takes the host model from the link and pairs the objects of the
        /// registered types by id; each side is read while the link's filter holds its model, the
        /// file last, which is the model the link's changes then refer to.
        /// </summary>
        public ManagerState init(bool bSilent, bool bNewFile)
        {
            if (_link == null)
                return ManagerState.msNotInit;
            if (!File.Exists(_fileName))
                return ManagerState.msInvalidALDENORFileName;

            GARRONOModel fileModel = new GARRONOModel();
            try
            {
                fileModel.LoadFromFile(_fileName);
            }
            catch (Exception)
            {
                return ManagerState.msInvalidALDENORFileName;
            }
            object hostModel = _link.getHostAppModel();
            if (!(hostModel is IGREXModel))
                return ManagerState.msCannotContinue;

            _values.Clear();
            Dictionary<int, KeyValuePair<object, GRTCSyncGTCGREXTypeDesc>> hostObjects = ReadModel((IGREXModel)hostModel);
            Dictionary<int, KeyValuePair<object, GRTCSyncGTCGREXTypeDesc>> fileObjects = ReadModel(fileModel);

            _elements = new TALLAVANSyncALDENORElementArray();
            foreach (int id in hostObjects.Keys.Union(fileObjects.Keys))
            {
                KeyValuePair<object, GRTCSyncGTCGREXTypeDesc> host, file;
                hostObjects.TryGetValue(id, out host);
                fileObjects.TryGetValue(id, out file);
                GRTCSyncGTCGREXTypeDesc desc = file.Value ?? host.Value;

                var element = new TALLAVANSyncALDENORElement(id, _elements.Count, desc.GARRONOTypeName, host.Key, file.Key,
                    (host.Key as IGREXObject)?.Folder, (file.Key as IGREXObject)?.Folder);
                if (host.Key != null && file.Key != null && host.Value != file.Value)
                    element.ElementStatus = eElementStatus.esIncompatible;
                else
                    Compare(element, desc);
                _elements.Add(element);
            }
            return ManagerState.msOk;
        }

        /// <summary>
        /// The objects of the registered types that the link's filter lets through, by id, each with
        /// the values of its type's attributes read now.
        /// </summary>
        private Dictionary<int, KeyValuePair<object, GRTCSyncGTCGREXTypeDesc>> ReadModel(IGREXModel model)
        {
            IGTCSyncFilter filter = _link as IGTCSyncFilter;
            if (filter != null)
                filter.Model = model;

            var objects = new Dictionary<int, KeyValuePair<object, GRTCSyncGTCGREXTypeDesc>>();
            foreach (IGREXObject obj in ((object[])model.Objects).OfType<IGREXObject>())
            {
                GRTCSyncGTCGREXTypeDesc desc = _typeDescs.FirstOrDefault(d => typeof(IGREXModel).Assembly.GetType(typeof(IGREXModel).Namespace + "." + d.GARRONOTypeName)?.IsInstanceOfType(obj) == true);
                if (desc == null || (filter != null && !filter.isValid(obj)) || objects.ContainsKey(obj.ID))
                    continue;
                objects.Add(obj.ID, new KeyValuePair<object, GRTCSyncGTCGREXTypeDesc>(obj, desc));
                _values[obj] = desc.Attributes.Select(att => EvaluateAttribute(obj, desc.GARRONOTypeName, att)).ToArray();
            }
            return objects;
        }

        /// <summary>
        /// The values read in ReadModel, by object, in the order of its type's attributes.
        /// </summary>
        private readonly Dictionary<object, object[]> _values = new Dictionary<object, object[]>();

        /// <summary>
        /// An attribute the host evaluates is asked of the link; any other is read through its
        /// methods, each a property of the object, and the link makes the value of what they gave.
        /// </summary>
        private object EvaluateAttribute(object obj, string type, GRTCSyncALDENORAttDesc att)
        {
            if (att.EvaluatedByHostApp)
                return ((IGRTCHostAppToSyncALDENORLink2)_link).evaluateAttribute(obj, att);

            object[] values = att.Methods.Select(m => obj.GetType().GetProperty(m.MethodName))
                .Where(p => p != null).Select(p => p.GetValue(obj, null)).ToArray();
            return _link.getAttributeValue(att.InternalAttName, type, values);
        }

        /// <summary>
        /// Gives a paired element its attributes' statuses: identical when the values read the same,
        /// incompatible when the link says they cannot be matched, modified otherwise. The element is
        /// modified when one attribute is, else incompatible when one is, else identical. An element
        /// on one side only keeps its values, uncompared.
        /// </summary>
        private void Compare(TALLAVANSyncALDENORElement element, GRTCSyncGTCGREXTypeDesc desc)
        {
            object[] none = new object[desc.Attributes.Count];
            object[] hostValues = element.HostObject != null ? _values[element.HostObject] : none;
            object[] fileValues = element.FileObject != null ? _values[element.FileObject] : none;

            for (int i = 0; i < desc.Attributes.Count; ++i)
            {
                GRTCSyncALDENORAttDesc att = desc.Attributes[i];
                element.Values[att.AttName] = new[] { hostValues[i], fileValues[i] };
                if (element.HostObject == null || element.FileObject == null)
                    continue;

                string hostValue = _link.formatAttributeValue(att.InternalAttName, desc.GARRONOTypeName, hostValues[i], FormatFor.ffValue);
                string fileValue = _link.formatAttributeValue(att.InternalAttName, desc.GARRONOTypeName, fileValues[i], FormatFor.ffValue);
                if (hostValue == fileValue)
                    element[att.AttName] = eAttributeStatus.attIdentical;
                else if (_link.areAttValuesIncompatible(att.InternalAttName, desc.GARRONOTypeName, hostValues[i], fileValues[i]))
                    element[att.AttName] = eAttributeStatus.attIncompatible;
                else
                    element[att.AttName] = eAttributeStatus.attModified;
            }

            if (element.HostObject != null && element.FileObject != null)
            {
                // An attribute of the other types is identical: both sides lack it.
                foreach (GRTCSyncALDENORAttDesc att in AllAttributes.Where(a => !element.Values.ContainsKey(a.AttName)))
                    element[att.AttName] = eAttributeStatus.attIdentical;

                var statuses = desc.Attributes.Select(att => element[att.AttName]).ToList();
                element.ElementStatus = statuses.Contains(eAttributeStatus.attModified) ? eElementStatus.esModified
                    : statuses.Contains(eAttributeStatus.attIncompatible) ? eElementStatus.esIncompatible : eElementStatus.esIdentical;
            }
        }

        /// <summary>
        /// The attributes of all registered types, each internal name once, in the order of
        /// registration.
        /// </summary>
        private List<GRTCSyncALDENORAttDesc> AllAttributes
        {
            get { return _typeDescs.SelectMany(d => d.Attributes).GroupBy(a => a.InternalAttName).Select(g => g.First()).ToList(); }
        }

        private GRTCSyncALDENORAttDesc AttributeByRunName(string strAttRunName)
        {
            return AllAttributes.FirstOrDefault(a => a.AttName == strAttRunName);
        }

        #endregion

        #region What the window asks

        /// <summary>
        /// The registered types and, first, all elements: keys and names for the user, paired by
        /// position.
        /// </summary>
        public void getAllTypesData(out Array types, out Array typesDisplayed)
        {
            types = new[] { AllElements }.Concat(_typeDescs.Select(d => d.GARRONOTypeName)).ToArray();
            typesDisplayed = new[] { AllElements }.Concat(_typeDescs.Select(d => d.UserTypeName)).ToArray();
        }

        public void getAllAttributesData(out Array internalNames, out Array runNames, out Array hasBitmap)
        {
            List<GRTCSyncALDENORAttDesc> attributes = AllAttributes;
            internalNames = attributes.Select(a => a.InternalAttName).ToArray();
            runNames = attributes.Select(a => a.AttName).ToArray();
            hasBitmap = attributes.Select(a => _link.getAttDisplayType(a.InternalAttName) == AttDisplayType.adtBMP).ToArray();
        }

        public void getConfigDataFor(string strType, out Array knownAttributes)
        {
            knownAttributes = (strType == AllElements ? AllAttributes : _typeDescs.Where(d => d.GARRONOTypeName == strType).SelectMany(d => d.Attributes))
                .Select(a => a.InternalAttName).ToArray();
        }

        /// <summary>
        /// The compared elements; all of them carry the attributes of the window's columns.
        /// </summary>
        public TALLAVANSyncALDENORElementArray getElementsFor(Array attributeRunNames)
        {
            return _elements;
        }

        /// <summary>
        /// The value of one side, formatted by the link; an attribute the element does not have
        /// formats as no value.
        /// </summary>
        public string getFormattedAttributeValue(string strAttRunName, eAttributeSource source, TALLAVANSyncALDENORElement element, FormatFor ff)
        {
            object[] values;
            object value = element.Values.TryGetValue(strAttRunName, out values) ? values[(int)source] : null;
            GRTCSyncALDENORAttDesc att = AttributeByRunName(strAttRunName);
            return _link.formatAttributeValue(att != null ? att.InternalAttName : strAttRunName, element.ElementType, value, ff);
        }

        /// <summary>
        /// The bitmap the link names for the attribute's state, loaded from the link's resources.
        /// </summary>
        public long getBitmapFor(string strAttRunName, eAttributeSource source, TALLAVANSyncALDENORElement element)
        {
            GRTCSyncALDENORAttDesc att = AttributeByRunName(strAttRunName);
            AttBitmapType abt = AttBitmapType.abtModified;
            if (element.ElementStatus == eElementStatus.esHostAppOnly)
                abt = AttBitmapType.abtHostApp;
            else if (element.ElementStatus == eElementStatus.esFileOnly)
                abt = AttBitmapType.abtFile;
            else if (element[strAttRunName] == eAttributeStatus.attIdentical)
                abt = AttBitmapType.abtIdent;
            else if (element[strAttRunName] == eAttributeStatus.attIncompatible)
                abt = AttBitmapType.abtIncompatible;

            int resourceId = _link.getBMPResIDForAtt(att != null ? att.InternalAttName : strAttRunName, element.ElementType, abt);
            return LoadBitmap(_link.getResourceHandle(), new IntPtr(resourceId)).ToInt64();
        }

        [DllImport("user32.dll")]
        private static extern IntPtr LoadBitmap(IntPtr hInstance, IntPtr lpBitmapName);

        /// <summary>
        /// An attribute shown as a bitmap, other than the element type, stands for sub-elements
        /// (efforts, releases, connection parameters).
        /// </summary>
        public bool isSpecialAttribute(string strAttName)
        {
            GRTCSyncALDENORAttDesc att = AllAttributes.FirstOrDefault(a => a.InternalAttName == strAttName);
            return _link.getAttDisplayType(strAttName) == AttDisplayType.adtBMP && (att == null || att.AttName != _attElementTypeName);
        }

        /// <summary>
        /// The sub-elements of a special attribute whose values are torsors: one, with the six
        /// components under the names the host gave them.
        /// </summary>
        public bool getInfoForSpecialAttribute(TALLAVANSyncALDENORElement element, string strAttRunName, out Array attributeRunNames, out TALLAVANSyncALDENORElementArray subElements)
        {
            attributeRunNames = null;
            subElements = null;
            object[] values;
            if (!element.Values.TryGetValue(strAttRunName, out values) || !values.Any(v => v is GARRONOGeometryTorsor))
                return false;

            var torsor = new TALLAVANSyncALDENORElement(element.ElementID.ObjectID, 0, element.ElementType, element.HostObject, element.FileObject,
                element.getFolderProperty(eAttributeSource.eFromHostApp), element.getFolderProperty(eAttributeSource.eFromFile));
            torsor.ElementStatus = element.ElementStatus;
            for (int i = 0; i < _torsorNames.Length; ++i)
            {
                object[] components = values.Select(v => v is GARRONOGeometryTorsor ? (object)Component((GARRONOGeometryTorsor)v, i) : null).ToArray();
                torsor.Values[_torsorNames[i]] = components;
                torsor[_torsorNames[i]] = Equals(components[0], components[1]) ? eAttributeStatus.attIdentical : element[strAttRunName];
            }
            attributeRunNames = _torsorNames.ToArray();
            subElements = new TALLAVANSyncALDENORElementArray { torsor };
            return true;
        }

        private static double Component(GARRONOGeometryTorsor torsor, int index)
        {
            return new[] { torsor.Fx, torsor.Fy, torsor.Fz, torsor.Mx, torsor.My, torsor.Mz }[index];
        }

        /// <summary>
        /// Marks again the attributes accepted in an earlier run on this file that still differ.
        /// </summary>
        public void restoreSettingsOnLoad()
        {
            HashSet<string> accepted;
            if (!s_accepted.TryGetValue(_fileName, out accepted))
                return;
            foreach (TALLAVANSyncALDENORElement element in _elements)
            {
                foreach (string runName in element.Values.Keys.Where(r => accepted.Contains(element.ElementID.ObjectID + "|" + r)))
                {
                    if (element[runName] != eAttributeStatus.attIdentical)
                        element[runName] = eAttributeStatus.attAccepted;
                }
            }
        }

        /// <summary>
        /// Writes the differences, as the link names and formats them, to a text file beside the
        /// exchange file, and opens it.
        /// </summary>
        public void generateReport()
        {
            var link = (IGRTCHostAppToSyncALDENORLink2)_link;
            var lines = new List<string> { _hostAppName + ": " + _hostAppModelName + " (" + _hostAppFilePath + ") - " + _fileName };
            foreach (TALLAVANSyncALDENORElement element in _elements.Where(e => e.ElementStatus != eElementStatus.esIdentical))
            {
                lines.Add(element.ElementType + " " + element.ElementID.ObjectID + " " + link.getReportElementName(element.HostObject ?? element.FileObject) + ": " + element.ElementStatus);
                foreach (string runName in element.Values.Keys.Where(r => element[r] != eAttributeStatus.attIdentical))
                {
                    lines.Add("    " + runName + ": " + getFormattedAttributeValue(runName, eAttributeSource.eFromHostApp, element, FormatFor.ffReport)
                        + " -> " + getFormattedAttributeValue(runName, eAttributeSource.eFromFile, element, FormatFor.ffReport));
                }
            }
            string report = Path.ChangeExtension(_fileName, ".report.txt");
            File.WriteAllLines(report, lines);
            Process.Start(report);
        }

        #endregion

        #region Applying

        /// <summary>
        /// Hands the accepted changes to the link: a file-only element is created, a host-only one
        /// removed, a modified one updated in its accepted attributes. An incompatible element, and
        /// a change the link could not make, is reported back to the link.
        /// </summary>
        public void applyChanges()
        {
            var hostObjects = new List<object>();
            var fileObjects = new List<object>();
            var changeTypes = new List<int>();
            var acceptedAttributes = new List<object>();
            var incompatible = new List<object>();
            HashSet<string> accepted;
            if (!s_accepted.TryGetValue(_fileName, out accepted))
                s_accepted[_fileName] = accepted = new HashSet<string>();

            foreach (TALLAVANSyncALDENORElement element in _elements)
            {
                List<string> runNames = element.Values.Keys.Where(r => element[r] == eAttributeStatus.attAccepted).ToList();
                if (runNames.Count == 0)
                    continue;
                runNames.ForEach(r => accepted.Add(element.ElementID.ObjectID + "|" + r));

                ChangeType change;
                if (element.ElementStatus == eElementStatus.esFileOnly)
                    change = ChangeType.ctCreation;
                else if (element.ElementStatus == eElementStatus.esHostAppOnly)
                    change = ChangeType.ctRemoval;
                else if (element.ElementStatus == eElementStatus.esModified)
                    change = ChangeType.ctModification;
                else
                {
                    incompatible.Add(element.HostObject);
                    continue;
                }
                hostObjects.Add(element.HostObject);
                fileObjects.Add(element.FileObject);
                changeTypes.Add((int)change);
                acceptedAttributes.Add(runNames.Select(r => AttributeByRunName(r).InternalAttName).ToArray());
            }

            var link = (IGRTCHostAppToSyncALDENORLink4)_link;
            if (changeTypes.Count > 0)
            {
                object outObjects, returnValues;
                link.applyAllChanges(hostObjects.ToArray(), fileObjects.ToArray(), changeTypes.ToArray(), acceptedAttributes.ToArray(), out outObjects, out returnValues);
                object[] outObjectsArray = (object[])outObjects;
                int[] returnValuesArray = (int[])returnValues;
                for (int i = 0; outObjectsArray != null && i < outObjectsArray.Length; ++i)
                {
                    if (returnValuesArray[i] != 0)
                        incompatible.Add(outObjectsArray[i]);
                }
            }
            link.informAboutIncompatibleElements(incompatible.ToArray());
        }

        #endregion
    }
}
