/*
 * Declares the standard COM IDispatch interface so managed code can call it directly. It is marked
 * InterfaceIsIUnknown, so its methods follow the three IUnknown slots, and their order here must
 * match the COM layout. PreserveSig makes each method return the raw HRESULT as an int instead of
 * throwing.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Autodesk.AdvanceSteelLink.Application.Utils {

    /// <summary> This type is not exposed in the TypeLibrary. So we have to import it. </summary>
    [ComImport]
    [Guid("00020400-0000-0000-C000-000000000046")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IDispatch {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetTypeInfoCount(out int Count);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetTypeInfo([MarshalAs(UnmanagedType.U4)] int iTInfo,
                        [MarshalAs(UnmanagedType.U4)] int lcid, out ITypeInfo typeInfo);

        /// <summary>
        /// Maps the names in rgsNames to dispatch ids written into rgDispId, which must hold at
        /// least cNames entries.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetIDsOfNames(ref Guid riid, [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPWStr)] string[] rgsNames, int cNames,
                          int lcid, [MarshalAs(UnmanagedType.LPArray)] int[] rgDispId);

        /// <summary>
        /// Calls the member with dispatch id dispIdMember; the result and error details come back
        /// through pVarResult and pExcepInfo.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Invoke(int dispIdMember, ref Guid riid, uint lcid, ushort wFlags, ref System.Runtime.InteropServices.ComTypes.DISPPARAMS pDispParams, out object pVarResult, ref System.Runtime.InteropServices.ComTypes.EXCEPINFO pExcepInfo,
                   IntPtr[] pArgErr);
    }
}
