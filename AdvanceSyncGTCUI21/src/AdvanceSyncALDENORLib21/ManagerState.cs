/*
 * Lists the result codes a sync manager reports, with msOk as zero.
 */
namespace AdvanceSyncALDENORLib21
{
    public enum ManagerState
    {
        msOk,

        msInvalidALDENORFileName,

        msMismatchFiles,

        msCancel,

        msNotInit,

        msCannotContinue
    }
}
