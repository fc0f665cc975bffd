/*
 * Declares the COM-visible contract a host uses to drive the sync window: check version
 * compatibility, initialize with a parent window handle and manager, then show, refresh or close
 * it.
 */
namespace AdvanceSyncGTCUI21
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;

    using AdvanceSyncALDENORLib21;

    [ComVisible(true)]
    [Guid("86C9B5FC-AF4A-4001-A310-B787D095B0CD")]
    public interface IGTCSyncUI
    {
        /// <summary>
        /// The answer comes back through the out int rather than as a return value.
        /// </summary>
        void IsVersionCompatible(int nVersion, out int nIsCompatible);

        void Initialize(IntPtr parentHwnd, IGRTCSyncALDENORManager ALDENORSyncManager);

        void ShowWindow(bool bShowWindow);

        void Update();

        void Close();        
    }
}
