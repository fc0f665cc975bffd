using System.Collections.Generic;
using ADVANCEEXCHANGEMODELLib21;
using Autodesk.AdvanceSteelLink.Application.Objects.Features;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.AdvanceSteelLink.Mapping.FamilyProfile;
using Autodesk.AdvanceSteelLink.Mapping.Utils;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ExtensionMethods = Autodesk.AdvanceSteelLink.Application.Utils.ExtensionMethods;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public class RevitBoundaryConditions : RevitObject
    {
        public RevitBoundaryConditions()
        {
            Points = new List<XYZ>();
            Bulges = new List<double>();
            Torsor = new GARRONOGeometryTorsorClass();
        }

        public override IGREXObject GetALDENORObject(GARRONOModel model)
        {
            var part = new GARRONOSupportClass();
            SetInfo(part);

            for (int i = 0; i < Points.Count; i++)
            {
                part.AddPoint(ExtensionMethods.ToGeometryPoint(ExtensionMethods.FeetToMeter(Points[i])));
                part.AddBulge(ExtensionMethods.FeetToMeter(Bulges[i]));
            }
            part.Release = Torsor;
            model.AddObject(part);
            return part;
        }

        public override bool SetFromALDENOR(IGREXObject garronoObject)
        {
            return base.SetFromALDENOR(garronoObject);
        }

        public override SyncObjectType SyncType
        {
            get { return SyncObjectType.Support; }
        }

        public override Element CreateToRevit(UIApplication app, Element element)
        {
            return null;
        }

        public List<XYZ> Points { get; private set; }
        public List<double> Bulges { get; private set; }

        public GARRONOGeometryTorsor Torsor { get; private set; }
    }
}
