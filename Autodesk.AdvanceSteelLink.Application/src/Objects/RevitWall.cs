/*
 * Abstract base for walls synchronized between Revit and the exchange model, holding the contour,
 * end points, thickness, name, role, holes and a features manager that subclasses drive.
 */
using Autodesk.AdvanceSteel.Geometry;
using Autodesk.AdvanceSteelLink.Application.Objects.Features;
using System.Collections.Generic;

namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public abstract class RevitWall : RevitObject
    {
        protected FeaturesManager<ADVANCEEXCHANGEMODELLib21.GARRONOWall> _featManager;

        /// <summary>
        /// Gives every property a non-null default: an empty contour and hole list, an empty name,
        /// thickness 0.2 and role "Standard".
        /// </summary>
        public RevitWall()
        {
            Contour = new Polyline3d();
            StartPoint = new Point3d();
            EndPoint = new Point3d();
            Name = string.Empty;
            Thickness = 0.2;
            Role = "Standard";
            _featManager = new FeaturesManager<ADVANCEEXCHANGEMODELLib21.GARRONOWall>();

            Holes = new List<RevitHole>();
        }

        public Polyline3d Contour
        {
            get;
            set;
        }

        public Point3d StartPoint
        {
            get;
            set;
        }
        public Point3d EndPoint
        {
            get;
            set;
        }

        public double Thickness
        {
            get;
            set;
        }

        public string Name
        {
            get;
            set;
        }
        public string Role
        {
            get;
            set;
        }

        public List<RevitHole> Holes
        {
            get;
            set;
        }
    }
}
