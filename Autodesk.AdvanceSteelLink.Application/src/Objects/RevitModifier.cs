using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Application.ExtensibleStorage;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Linq;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public class RevitModifier : RevitObject
    {
        public Reference Reference { get; set; }

        public override SyncObjectType SyncType => SyncObjectType.AS2024_Modifier;

        /// <summary>
        /// Empty, modifiers cant be created to Revit
        /// </summary>
        /// <returns>Element</returns>
        public override Element CreateToRevit(UIApplication app, Element element)
        {
            return null;
        }

        /// <summary>
        /// Find the exchange model object stored for the modifier's reference
        /// </summary>
        /// <param name="model"></param>
        /// <returns>IGREXObject</returns>
        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            IGREXObject returnValue = null;
            var elements = ((object[])model.Objects).OfType<IGREXObject>();
            var id = StorageTableUtils.GetValue(Reference);
            if (id > 0)
            {
                returnValue = elements.FirstOrDefault(x => x.ID == id);
            }

            return returnValue;
        }

        /// <summary>
        /// Empty, modifiers are connected to other elements. Use RevitModifier.Reference to get hold of Reference.
        /// </summary>
        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            return base.SetFromALDENOR(garronoObject);
        }

        /// <summary>
        /// Fill the RevitObject information with modifier FilerObject information
        /// </summary>
        /// <returns>bool</returns>
        public override bool SetFromRevit(Document doc, Reference reference)
        {
            Reference = reference;
            return true;
        }
    }
}
