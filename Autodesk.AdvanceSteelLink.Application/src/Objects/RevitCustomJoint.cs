/*
 * Bundles component objects, each paired with its Revit reference, into one joint for export only,
 * since CreateToRevit returns null. GetALDENORObject has each component add itself to the model
 * and stores the id of the result against that component's reference. It returns whatever the last
 * component in dictionary order gave, or null when there are no components.
 */
using System.Collections.Generic;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public class RevitCustomJoint : RevitObject
    {
        public RevitCustomJoint()
        {
            // Keying by object means each component appears only once, with one reference.
            Components = new Dictionary<RevitObject, Reference>();
        }

        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.CustomJoint; }
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            return null;
        }

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            IGREXObject part = null;

            foreach (var kvp in Components)
            {
                // Each component builds its own object and adds it to the model itself.
                part = kvp.Key.GetALDENORObject(model);

                // An id is stored only for components that produced an object. A null result still
                // becomes the return value when it comes last.
                if(part != null)
                    StorageTableUtils.SetALDENORId(kvp.Value, part, model);
            }
            
            return part;
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            return base.SetFromALDENOR(garronoObject);
        }

        public Dictionary<RevitObject, Reference> Components { get; set; }
    }
}
