/*
 * Declares FormatFor, which chooses whether cells are formatted for the grid or for a report, in
 * the same namespace as the library types.
 */
using System;
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;

namespace AdvanceSyncALDENORLib21
{
    /// <summary>
    /// Enum FormatFor
    /// Tells the plugin how to format the cells for the grid: for a report or for the grid
    /// </summary>
    public enum FormatFor
    {
        ffGrid,
        ffReport
    }
    
}
