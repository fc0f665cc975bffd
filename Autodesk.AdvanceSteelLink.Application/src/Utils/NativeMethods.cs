/*
 * Declares reference-axis positions and P/Invoke entry points that ask a native library about a
 * profile given by name. Results come back through ref double arguments, and each call returns an
 * int.
 */
using System.Runtime.InteropServices;

namespace Autodesk.AdvanceSteelLink.Application.Utils {
    /// <summary>
    /// Values 0 to 8 form a three-by-three grid, upper, mid and lower by left, sys and right. The
    /// three Web members sit at 100 plus the value of the matching Sys member.
    /// </summary>
    public enum eRefAxis
    {
        kUpperLeft = 0,
        kUpperSys = 1,
        kUpperRight = 2,

        kMidLeft = 3,
        kSysSys = 4,
        kMidRight = 5,

        kLowerLeft = 6,
        kLowerSys = 7,
        kLowerRight = 8,

        kContourCenter = 9,

        kUpperWeb = 101,
        kSysWeb = 104,
        kLowerWeb = 107
    }

    public static class NativeMethods {
        [DllImport("AdvanceALDENORProfiles21_64.dll")]
        internal static extern int GetProfileInformation([MarshalAs(UnmanagedType.LPWStr)] string strProfile, ref double dfDeltaX, ref double dfDeltaY, ref double dfProfileHeight, ref double dfProfileWidth);

        [DllImport("AdvanceALDENORProfiles21_64.dll")]
        internal static extern int getRefOffsets([MarshalAs(UnmanagedType.LPWStr)] string strProfile, eRefAxis refAxis, ref double dfOffsetX, ref double dfOffsetY);
    }
}
