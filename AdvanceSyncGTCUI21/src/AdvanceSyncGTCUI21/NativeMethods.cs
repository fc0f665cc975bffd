/*
 * Exposes the GDI DeleteObject call for freeing native GDI handles; failure shows only as a false
 * return.
 */
namespace AdvanceSyncGTCUI21
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    internal static class NativeMethods
    {
        [DllImport("gdi32.dll", SetLastError = false)]
        internal static extern bool DeleteObject(IntPtr hObject);
    }
}
