/*
 * Integer-backed enums for attribute bitmap kinds, attribute display modes, change kinds
 * (modification, creation, removal) and formatting targets. Each member has an explicit value, so
 * its integer does not depend on declaration order.
 */
using System.Runtime.InteropServices;

namespace AdvanceSyncALDENORLib21
{
    public enum AttBitmapType : int
    {
        abtHostApp= 0,
        abtFile= 1,
        abtIdent= 2,
        abtModified= 3,
        abtIncompatible= 4,
        abtUnsupported= 5,
        abtUnsupportedHostApp= 6,
        abtUnsupportedFile= 7
    }

    public enum AttDisplayType : int
    {
        adtString= 0,
        adtBMP= 1
    }

    public enum ChangeType : int
    {
        ctModification= 0,
        ctCreation= 1,
        ctRemoval= 2
    }


    public enum FormatFor : int
    {
        ffGrid= 0,
        ffReport= 1,
        ffValue= 2
    }
}
