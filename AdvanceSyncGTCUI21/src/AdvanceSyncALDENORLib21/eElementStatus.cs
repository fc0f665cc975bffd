/*
 * Classifies each element's comparison result, with esAny at -1 and the others numbered from zero.
 */
namespace AdvanceSyncALDENORLib21
{
    public enum eElementStatus
    {
        esAny = -1,

        esHostAppOnly,

        esFileOnly,

        esNotCalculated,

        esModified,

        esIdentical,

        esIncompatible,

        esUnknown
    }
}
