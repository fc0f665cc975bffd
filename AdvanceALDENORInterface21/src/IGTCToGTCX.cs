/*
 * COM-visible contract for bundling a document with reference files into one package, and for
 * listing or extracting them again.
 */
using System.Runtime.InteropServices;

namespace AdvanceALDENORInterface21
{
    /// interface IGTCToGTCX
    [ComVisible(true), Guid("2121B49A-22CC-450A-A971-5CEED00E853B")]
    public interface IGTCToGTCX
    {
        /// <summary>
        /// IDs and FolderReference are indexed alongside FullPaths, so each needs at least as many
        /// entries.
        /// </summary>
        void CreatePackage(string sPathName, string ALDENORFileName, string[] IDs, string[] FullPaths, string ALDENORFolder, string[] FolderReference);
        void ExtractPackage(string packagePath, string NCID, string sPathName);
        void ExtractALDENORFile(string packagePath, out string strALDENORFileName, out string strExtractPath);
        void GetExternalReferencesInfo(string packagePath, out string[] arrIDs, out string[] arrReferenceNames, out string[] arrReferenceTypes);
    }
}
