/*
 * Defines where an attribute's value comes from and how its comparison was resolved.
 */
namespace AdvanceSyncALDENORLib21
{
    public enum eAttributeSource
    {
        eFromHostApp,

        eFromFile
    }

    public enum eAttributeStatus
    {
        /// <summary>
        /// attAny sits at -1, outside the zero-based run of the other statuses.
        /// </summary>
        attAny = -1,

        attNotConsidered,

        attAccepted,

        attIgnored,

        attDelayed,

        attIdentical,

        attIncompatible,

        attModified,

        attUnchecked
    }
}
