/*
 * Represents a Revit structural hub as a node for an exchange model, carrying its origin and
 * per-element analysis results. SetFromRevit fills Origin from the hub and ConnectedObjects from
 * an analyser that GetResultsAccess calls through reflection. GetALDENORObject must run after
 * that, because it turns those results into efforts on the model lines that match each connected
 * element's stored id. Nothing is written back to Revit: CreateToRevit returns null and
 * SetFromALDENOR only defers to the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Application.Utils;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.Structure;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using System.Reflection;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public class RevitNode : RevitObject
    {
        /// <summary>
        /// Starts with its origin at zero and no connected elements, so GetALDENORObject returns
        /// null until SetFromRevit has filled them.
        /// </summary>
        public RevitNode()
        {
            Origin = new XYZ();
            ConnectedObjects = new Dictionary<ElementId, List<object[]>>();
        }

        public XYZ Origin { get; set; }

        /// <summary>
        /// Keyed by connected Revit element; each value holds one result record per load case, laid
        /// out as the comment in GetALDENORObject describes.
        /// </summary>
        public Dictionary<ElementId, List<object[]>> ConnectedObjects { get; private set; }

        /// <summary>
        /// Builds a node linked to each model line that matches a connected element and adds one
        /// effort per result record. The node is added to the model only when at least one line
        /// matched; otherwise it returns null and leaves the model unchanged.
        /// </summary>
        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            if (model == null || ConnectedObjects.Count == 0)
            {
                return null;
            }
            Document doc = RevitLinkUtils.getActiveDocument(RevitLinkUtils.App);
            // Only line objects in the model are searched when matching connected elements.
            var lines = ((object[])((IGREXModel)(model)).Objects).OfType<ADVANCEEXCHANGEMODELLib21.IGREXLine>();
            GARRONONode node = new GARRONONodeClass();
            SetInfo(node);
            node.Origin = Origin.ToGeometryPoint();
            bool success = false;
            foreach (var kvp in ConnectedObjects)
            {
                Element element = doc.GetElement(kvp.Key);
                // Elements without a positive stored id are skipped, as are ids that match no
                // line.
                int aldenorId = StorageTableUtils.GetValue(element.UniqueId);
                if (aldenorId > 0)
                {
                    var line = lines.FirstOrDefault(x => x.ID == aldenorId);
                    if (line != null)
                    {
                        double distance1 = Origin.DistanceTo(line.CADStart.ToXYZ());
                        double distance2 = Origin.DistanceTo(line.CADEnd.ToXYZ());
                        // Picks the line end the hub sits at; equal distances select the end
                        // values. For example, distances 0.0 and 5.0 select the start values.
                        bool isFirstClosest = distance1 < distance2;
                        // Numbering restarts at zero for each connected element, so it follows the
                        // record order within that element's list only.
                        int loadCase = 0;
                        foreach (var record in kvp.Value)
                        {
                            GARRONOEffort effort = new GARRONOEffortClass();
                            effort.LoadCase = (string)record[0];
                            effort.LoadCaseNumber = loadCase++;
                            effort.Link = line;
                            GARRONOGeometryTorsor torsor = new GARRONOGeometryTorsorClass();
                            // a record holds the load, then MY, MZ, MX, FY, FZ and FX at the start and the end, then the load id
                            if (isFirstClosest)
                            {
                                // Start values sit at the odd indices 1 to 11, and each end value
                                // sits one index later, at 2 to 12.
                                torsor.Fx += (double)record[11];
                                torsor.Fy += (double)record[7];
                                torsor.Fz += (double)record[9];
                                torsor.Mx += (double)record[5];
                                torsor.My += (double)record[1];
                                torsor.Mz += (double)record[3];
                                // A relation is added for every record, not once per line.
                                node.AddNodeRelation(eNodeRelation.NR_Start);
                            }
                            else
                            {
                                torsor.Fx += (double)record[12];
                                torsor.Fy += (double)record[8];
                                torsor.Fz += (double)record[10];
                                torsor.Mx += (double)record[6];
                                torsor.My += (double)record[2];
                                torsor.Mz += (double)record[4];
                                node.AddNodeRelation(eNodeRelation.NR_End);
                            }
                            effort.Torsor = torsor;
                            node.AddEffort(effort.LoadCaseNumber, effort);
                        }
                        // The line is linked once per element, after all of its efforts.
                        node.AddLink(line);
                        success = true;
                    }
                }
            }
            if (!success)
            {
                return null;
            }
            ((IGREXModel)(model)).AddObject(node);
            return node;
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            return base.SetFromALDENOR(garronoObject);
        }

        public override bool SetFromRevit(Document doc, Reference reference)
        {
            // The base result is returned even if the element lookup below finds nothing.
            bool res = base.SetFromRevit(doc, reference);

            Element revitElem = doc.GetElement(reference);
            if (revitElem != null)
            {
                // The cast throws if the referenced element is not a Hub.
                Hub hub = (Hub)revitElem;
                XYZ origin = hub.GetOrigin();
                if (origin != null)
                {
                    // If the hub has no origin, Origin keeps its earlier value.
                    Origin = origin.FeetToMeter();
                }
                // Replaces any earlier results entirely.
                ConnectedObjects = GetResultsAccess(Exporter.Analyser, doc, hub);
            }

            return res;
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            return null;
        }

        public override SyncObjectType SyncType => SyncObjectType.Node;

        /// <summary>
        /// Any null argument, missing method, null or wrongly typed result, or exception gives an
        /// empty dictionary.
        /// </summary>
        public static Dictionary<ElementId, List<object[]>> GetResultsAccess(object analyser, Document doc, Hub hub)
        {
            if (analyser == null || doc == null || hub == null)
            {
                return new Dictionary<ElementId, List<object[]>>();
            }
            Dictionary<ElementId, List<object[]>> dictionary = new Dictionary<ElementId, List<object[]>>();
            try
            {
                MethodInfo method = analyser.GetType().GetMethod("GetResultsAccessFromHub");
                if (method != null)
                {
                    // The third slot is the output argument; Invoke copies an out or ref value
                    // back into this array after the call.
                    object[] parameters = new object[] { doc, hub, null };
                    method.Invoke(analyser, parameters);
                    if (parameters != null && parameters.Length > 2 && parameters[2] != null)
                    {
                        if (!(parameters[2] is Dictionary<ElementId, List<object[]>> dict))
                        {
                            return new Dictionary<ElementId, List<object[]>>();
                        }
                        dictionary = dict;
                    }
                }
            }
            catch (Exception)
            {
            }
            return dictionary;
        }
    }
}
