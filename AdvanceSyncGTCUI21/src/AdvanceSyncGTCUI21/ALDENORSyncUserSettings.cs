/*
 * Keeps the window's settings between runs in the user's settings: the keys of the columns shown
 * in the grid, joined with commas.
 */
using AdvanceSyncGTCUI21.Properties;

namespace AdvanceSyncGTCUI21
{
    public static class ALDENORSyncUserSettings
    {
        public static string[] GetVisibleColumnsList()
        {
            return Settings.Default.VisibleColumns.Split(',');
        }

        public static void SetVisibleColumnsList(string visibleColumns)
        {
            Settings.Default.VisibleColumns = visibleColumns;
            Settings.Default.Save();
        }
    }
}
