/*
 * Copies the phase and the comment text of an exchange member onto a Revit element. Phases are
 * looked up by name in a static name-to-phase map, which is built from the document on first use
 * and kept until Clear. ImportParameters gets the active document from the application, sets the
 * element's created-phase parameter when the member's phase name is found, and then writes the
 * member's PostIt text into the instance comments parameter.
 */
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections.Generic;

namespace Autodesk.AdvanceSteelLink.Application.Utils
{
    public static class RevitPhases
    {
        private static bool _initialized = false;
        private static Dictionary<string, Autodesk.Revit.DB.Element> _map = new Dictionary<string, Autodesk.Revit.DB.Element>();

        public static void Clear()
        {
            _map.Clear();
            _initialized = false;
        }

        private static void InitializeMap(Document doc)
        {
            if (!_initialized)
            {
                var phases = doc.GetElementsFromModel<Phase>();

                foreach (var p in phases)
                {
                    // When two phases share a name, the first one enumerated is kept and later
                    // ones are ignored.
                    if (!_map.ContainsKey(p.Name))
                    {
                        _map.Add(p.Name, p);
                    }
                }
                _initialized = true;
            }
        }

        private static Phase GetPhaseByName(Document doc, string name)
        {
            if (!_initialized)
                InitializeMap(doc);

            if ((doc == null) || string.IsNullOrEmpty(name))
                return null;

            if (_map.ContainsKey(name))
                return _map[name] as Phase;

            return null;
        }
        public static void ImportParameters(Element element, IGREXObject garronoObject, UIApplication app)
        {
            // Objects that are not IGREXMember are ignored, and no parameter is touched.
            if ((element == null) || (garronoObject == null) || !(garronoObject is IGREXMember) || (app == null))
                return;

            var doc = RevitLinkUtils.getActiveDocument(app);

            IGREXMember member = (IGREXMember)garronoObject;

            Parameter parameter = element.get_Parameter(BuiltInParameter.PHASE_CREATED);
            var phase = GetPhaseByName(doc, member.Phase);

            // An empty or unknown phase name leaves the created-phase parameter unchanged, but the
            // comment is still written below.
            if (phase != null)
                ParameterUtils.SetParameterValue(ref parameter, phase.Id);

            parameter = element.get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS);
            ParameterUtils.SetParameterValue(ref parameter, member.PostIt);
        }
    }
}
