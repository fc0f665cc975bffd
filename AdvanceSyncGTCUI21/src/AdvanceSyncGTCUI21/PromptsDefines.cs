/*
 * Gathers named integer identifiers for captions, buttons, legends, columns, group boxes and
 * messages. Every member is static, so callers read them through the class name without an
 * instance. All values are distinct from each other, and they are not declared in numeric order.
 */
using System.Windows;
using System.Windows.Controls;

namespace AdvanceSyncGTCUI21
{
    public class PromptsDefines
    {
        /// <summary>
        /// The constructor does nothing, since the class holds no instance state.
        /// </summary>
        public PromptsDefines()
        { }

        /// <summary>
        /// These are plain static fields, not const or readonly, so any code can reassign one at
        /// run time, and every reader then sees the new value.
        /// </summary>
        public static int IDS_SYNC_DLGBAR_CAPTION = 5000;

        public static int IDS_SYNC_BTN_APPLY_C = 5087;

        public static int IDS_SYNC_BTN_REFRESH_C = 5091;

        public static int IDS_SYNC_BTN_LOAD_C = 5092;

        public static int IDS_SYNC_BTN_REPORT_C = 5093;

        public static int IDS_SYNC_FILTER_C = 5101;

        public static int IDS_SYNC_BTN_LEGEND_MODIFIED = 5106;

        public static int IDS_SYNC_BTN_LEGEND_APPENDED = 5107;

        public static int IDS_SYNC_BTN_LEGEND_DELETED = 5108;

        public static int IDS_SYNC_BTN_LEGEND_INCOMPATIBLE = 5054;

        public static int IDS_SYNC_DETAILS_FILELOADED = 5070;

        public static int IDS_SYNC_BTN_CLEAR_ALL_C = 5078;

        public static int IDS_SYNC_BTN_CHECK_ALL_C = 5132;

        public static int IDS_SYNC_COLUMN_STATUS = 5027;

        public static int IDS_SYNC_COLUMN_ELEM_TYPE = 5122;

        public static int IDS_SYNC_COLUMN_MODEL_OBJ = 5123;

        public static int IDS_SYNC_COLUMN_CHANGE = 5124;

        public static int IDS_SYNC_GROUPBOX_ELEMENTS = 5125;

        public static int IDS_SYNC_GROUPBOX_CHANGES = 5126;

        public static int IDS_SYNC_FILE = 5128;

        public static int IDS_SYNC_MODEL = 5040;

        public static int IDS_SYNC_ADD_COLUMN = 5130;

        public static int IDS_SYNC_REMOVE_COLUMN = 5131;

        public static int IDS_SYNC_BTN_APPLY_FILTER = 5127;

        public static int IDS_SYNC_BTN_APPLY_ACTIONS = 5129;

        public static int IDS_SYNC_ALDENOR_DLG_SHOW_ELEMENTS_C = 5103;

        public static int IDS_OK_C = 5071;

        public static int IDS_SYNC_ALDENOR_DLGATT_GB_VALUES_C = 5074;

        public static int IDS_SYNCGTC_TOOLTIP_HOSTAPP_PREFIX = 5049;

        public static int IDS_ERRMSG_BAD_FILE = 5133;
    }
}
