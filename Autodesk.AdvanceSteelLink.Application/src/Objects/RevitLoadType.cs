/*
 * Kinds of load, point, line or area, with implicit values starting at zero.
 */
namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public enum RevitLoadType
    {
        PointLoad,
        LineLoad,
        AreaLoad
    }
}
