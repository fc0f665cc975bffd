using System.Runtime.InteropServices;

namespace AdvanceSyncALDENORLib21
{
    /// <summary>
    /// COM type-equivalence declarations; the numeric values must match the type library exactly.
    /// </summary>
    [TypeIdentifier("0D4C6473-E263-42C0-8AEE-227B1B0E2F5D", "AdvanceSyncALDENORLib21.AttBitmapType")]
    public enum AttBitmapType : int
    {
        /// <summary>
        /// Bitmap kinds for an attribute cell, showing which side holds a value and how the two
        /// compare.
        /// </summary>
        abtHostApp= 0,
        abtFile= 1,
        abtIdent= 2,
        abtModified= 3,
        abtIncompatible= 4,
        abtUnsupported= 5,
        abtUnsupportedHostApp= 6,
        abtUnsupportedFile= 7
    }

    [TypeIdentifier("0D4C6473-E263-42C0-8AEE-227B1B0E2F5D", "AdvanceSyncALDENORLib21.AttDisplayType")]
    public enum AttDisplayType : int
    {
        adtString= 0,
        adtBMP= 1
    }

    [TypeIdentifier("0D4C6473-E263-42C0-8AEE-227B1B0E2F5D", "AdvanceSyncALDENORLib21.ChangeType")]
    public enum ChangeType : int
    {
        /// <summary>
        /// Creation, modification and removal map to the Create, Update and Delete requests.
        /// </summary>
        ctModification= 0,
        ctCreation= 1,
        ctRemoval= 2
    }


    [TypeIdentifier("0D4C6473-E263-42C0-8AEE-227B1B0E2F5D", "AdvanceSyncALDENORLib21.FormatFor")]
    public enum FormatFor : int
    {
        ffGrid= 0,
        ffReport= 1
    }
}
