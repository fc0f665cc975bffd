/*
 * Declares the early-bound COM view of a synchronization manager component, matched to it by the
 * GUID above and by slot position. Calls go through the object's vtable in the order the members
 * are written, and the DispIds serve late-bound IDispatch callers. The first setters hand over a
 * host link, file paths and attribute names as BSTRs or interface pointers. The members after
 * Close exchange types, attribute data and element objects through SAFEARRAYs, strings and enums.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AdvanceSyncALDENORLib21
{
    /// <summary>
    /// This is the COM interop type, matched to the component's interface by its GUID, so
    /// the GUID must stay unchanged.
    /// </summary>
    [ComImport]
    [Guid("9F07C667-A56A-4880-A7BD-52AF31EF3974")]
    public interface IGRTCSyncALDENORManager
    {
        /// <summary>
        /// These members have no body: together with ComImport, InternalCall sends each call to the
        /// native object. For early-bound calls, the member's position in this declaration selects
        /// the native method, not its name.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        void setHostAppLink([In] [MarshalAs(UnmanagedType.Interface)] IGRTCHostAppToSyncALDENORLink pLink);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        void setALDENORFilePath([In] [MarshalAs(UnmanagedType.BStr)] string strALDENORFilePath);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        void setHostAppFilePath([In] [MarshalAs(UnmanagedType.BStr)] string strName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        void setAttElementTypeName([In] [MarshalAs(UnmanagedType.BStr)] string strName);

        /// <summary>
        /// A SpecialName method named _VtblGap has nothing to call and only reserves vtable slots,
        /// as many as its last number says. Here it keeps one slot, so setAttEffortsName sits one
        /// place past setAttElementTypeName. Removing or reordering any gap moves every later
        /// member onto the wrong native entry.
        /// </summary>
        [SpecialName]
        void _VtblGap1_1();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        void setAttEffortsName([In] [MarshalAs(UnmanagedType.BStr)] string strName);

        /// <summary>
        /// Reserves five slots, which keeps the torsor-name setters at their native offsets.
        /// </summary>
        [SpecialName]
        void _VtblGap2_5();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(12)]
        void setAttTorsorFxName([In] [MarshalAs(UnmanagedType.BStr)] string strName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(13)]
        void setAttTorsorFyName([In] [MarshalAs(UnmanagedType.BStr)] string strName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(14)]
        void setAttTorsorFzName([In] [MarshalAs(UnmanagedType.BStr)] string strName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(15)]
        void setAttTorsorMxName([In] [MarshalAs(UnmanagedType.BStr)] string strName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(16)]
        void setAttTorsorMyName([In] [MarshalAs(UnmanagedType.BStr)] string strName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(17)]
        void setAttTorsorMzName([In] [MarshalAs(UnmanagedType.BStr)] string strName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(18)]
        void setAttLevelStoreyName([In] [MarshalAs(UnmanagedType.BStr)] string strName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(19)]
        void addGARRONOTypeDesc([In] [MarshalAs(UnmanagedType.Interface)] GRTCSyncGTCGREXTypeDesc pDesc);

        /// <summary>
        /// UnmanagedType.Struct sends the object as a VARIANT, so the argument's runtime type
        /// decides the VARIANT type the component receives.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(20)]
        void initSynchronisation([In] [MarshalAs(UnmanagedType.Struct)] object varAtt);

        /// <summary>
        /// Without MarshalAs, a bool in a COM interface crosses as a VARIANT_BOOL, not a 4-byte
        /// Win32 BOOL.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(21)]
        void setDialogBarModal([In] bool bModal);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(22)]
        void setIsUsedFromRevit([In] bool bUsed);

        [SpecialName]
        void _VtblGap3_1();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(24)]
        void setHostAppName([In] [MarshalAs(UnmanagedType.BStr)] string strName);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(25)]
        void setLanguage([In] ushort nLanguage);

        /// <summary>
        /// Holds eight slots between setLanguage and setHostAppModelName.
        /// </summary>
        [SpecialName]
        void _VtblGap4_8();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(34)]
        void setHostAppModelName([In] [MarshalAs(UnmanagedType.BStr)] string strName);

        /// <summary>
        /// The widest gap: 35 slots lie between setHostAppModelName and Update, so dropping it
        /// would shift Update, Close and all the window calls down 35 places.
        /// </summary>
        [SpecialName]
        void _VtblGap5_35();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(72)]
        void Update();

        [SpecialName]
        void _VtblGap6_3();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(77)]
        void Close();

        // The calls of the synchronization window, after the last declared slot so that no
        // earlier slot moves.

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(78)]
        ManagerState init([In] bool bSilent, [In] bool bNewFile);

        /// <summary>
        /// Each out Array comes back as a SAFEARRAY the component fills. The signature leaves the
        /// element type open, so the caller converts each element itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(79)]
        void getAllTypesData(out Array types, out Array typesDisplayed);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(80)]
        void getAllAttributesData(out Array internalNames, out Array runNames, out Array hasBitmap);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(81)]
        void getConfigDataFor([In] [MarshalAs(UnmanagedType.BStr)] string strType, out Array knownAttributes);

        /// <summary>
        /// The names passed in are run names, the same kind getAllAttributesData returns in
        /// runNames.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(82)]
        TALLAVANSyncALDENORElementArray getElementsFor([In] Array attributeRunNames);

        /// <summary>
        /// The result depends on which source the attribute is read from and on the FormatFor
        /// target, so the same element and attribute can give different text.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(83)]
        string getFormattedAttributeValue([In] [MarshalAs(UnmanagedType.BStr)] string strAttRunName, [In] eAttributeSource source, [In] TALLAVANSyncALDENORElement element, [In] FormatFor ff);

        /// <summary>
        /// The return type is a 64-bit integer in .NET, so the native slot must return a value of
        /// the same width.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(84)]
        long getBitmapFor([In] [MarshalAs(UnmanagedType.BStr)] string strAttRunName, [In] eAttributeSource source, [In] TALLAVANSyncALDENORElement element);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(85)]
        bool isSpecialAttribute([In] [MarshalAs(UnmanagedType.BStr)] string strAttName);

        /// <summary>
        /// The bool result comes back separately from the two out values, which carry the attribute
        /// run names and the sub-elements of a special attribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(86)]
        bool getInfoForSpecialAttribute([In] TALLAVANSyncALDENORElement element, [In] [MarshalAs(UnmanagedType.BStr)] string strAttRunName, out Array attributeRunNames, out TALLAVANSyncALDENORElementArray subElements);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(87)]
        void notifyElementDoubleClicked([In] TALLAVANSyncALDENORElement element);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(88)]
        void restoreSettingsOnLoad();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(89)]
        bool isUsedFromRevit();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(90)]
        void RefreshHostAppModel();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(91)]
        void generateReport();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(92)]
        void notifyDlgBarClosed();

        /// <summary>
        /// Takes a numeric id and returns the matching string from the component.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(93)]
        string getUserString([In] int nId);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(94)]
        void applyChanges();
    }
}
