/*
 * Import and export formats with fixed, non-contiguous integer values; zero means unknown.
 */
namespace Autodesk.AdvanceSteelLink.Application.Objects
{
    public enum ImportExportFormat
    {
        kUnknown = 0,

        kSDNF2 = 3,

        kSDNF3 = 5,

        kSDNF = 6,

        kSMLX = 7,

        kCIS2 = 9,

        kPSS = 11,
    }
}
