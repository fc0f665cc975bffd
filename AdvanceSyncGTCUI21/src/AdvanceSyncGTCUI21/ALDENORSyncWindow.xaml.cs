/*
 * Runs a synchronization dialog that compares elements of a loaded steel exchange file with the
 * host model, through an IGRTCSyncALDENORManager. Loading or refreshing first asks the manager to
 * init. FillGridData then rebuilds the per-type attribute lists, creates a file column and a model
 * column per attribute, and turns every element into a GridRowItem whose cells are addressed by
 * attribute index. Column visibility works by moving GridViewColumn objects between the grid and
 * two hidden lists, driven by one shared header context menu whose Tag carries the clicked column
 * index. Check boxes on headers, rows and cells all write the CheckStatus flags of the row items,
 * and FilterItems derives the displayed list from _GridItems without changing it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Markup;

using AdvanceSyncALDENORLib21;

using Microsoft.Win32;

namespace AdvanceSyncGTCUI21
{
    public partial class ALDENORSyncWindow : Window
    {
        /// <summary>
        /// Maps each type key returned by the manager to its display text. FillGridData rebuilds
        /// it, the type filter panel and the row labels read it, and it is set to null while the
        /// grid is reset.
        /// </summary>
        public Dictionary<string, string> Types { get; set; }
        /// <summary>
        /// Elements last returned by the manager. The double-click and special-attribute code find
        /// an element here by matching its ObjectID against a row's Id.
        /// </summary>
        private TALLAVANSyncALDENORElementArray _AllElements;
        /// <summary>
        /// Every row built by the last fill, before filtering. FilterItems always starts from this
        /// list. The check handlers use its first row to find a cell index, which relies on every
        /// row holding its cells in the same attribute order.
        /// </summary>
        private List<GridRowItem> _GridItems = new List<GridRowItem>();
        private IGRTCSyncALDENORManager _FileSyncManager;
        /// <summary>
        /// Path of the loaded file, or empty when none is loaded. UpdateControls enables buttons by
        /// whether this file exists, and Window_Closing saves column settings only when it is
        /// non-empty.
        /// </summary>
        private string _FileFullPath = "";
        private string _Title = "";
        /// <summary>
        /// These prompts start with their defaults and are replaced in InitializePrompts, whose
        /// GetPrompt calls strip the [T] prefix. The prefixed text remains only if that method
        /// throws before reaching them.
        /// </summary>
        private string _AddColsPrompt = "[T]Add Columns";
        private string _RemColsPrompt = "[T]Remove Columns";
        private string _ModelPrompt = "[T]Model";
        private string _FileSufixPrompt = "[T]File";
        /// <summary>
        /// Appended to a run name to form the key of a file-value column, so the model and file
        /// columns of one attribute get distinct keys, for example Length and Length#ALDENOR#.
        /// RemoveColumn checks this suffix to decide which hidden list receives a column.
        /// </summary>
        private string _FileTagSufix = "#ALDENOR#";
        /// <summary>
        /// Formatted values equal to this text, ignoring case, are shown as empty cells.
        /// </summary>
        private string _DummyValToReplace = "X";
        /// <summary>
        /// Marker value: a row with any cell whose file value or displayed model value equals it is
        /// left out of the grid. It also stands in for the all-elements display text when no such
        /// type exists.
        /// </summary>
        private readonly string _IgnoreThisRow = "#@#@#@#@#@";
        /// <summary>
        /// Columns that were created but are not shown, split by source so the add-column menu can
        /// offer them under separate submenus. A column object lives either in gridItems.Columns or
        /// in one of these lists.
        /// </summary>
        private List<GridViewColumn> _HiddenModelColumns;
        private List<GridViewColumn> _HiddenFileColumns;
        /// <summary>
        /// The header currently sorted on and the adorner drawn on it. They are kept so the next
        /// sort click can remove the adorner and decide whether to flip the direction.
        /// </summary>
        private GridViewColumnHeader _CurSortCol;
        private SortAdorner _CurAdorner;
        /// <summary>
        /// Flag drawn on rows where none of the attributes has the accepted status. It stays null
        /// if the embedded image cannot be loaded, and then no flag appears.
        /// </summary>
        private BitmapSource _FlagImg;
        /// <summary>
        /// Keys of the columns to show when columns are first created. They are read from user
        /// settings at construction and replaced by the current grid's keys before every Update.
        /// </summary>
        private string[] _VisibleColumns = ALDENORSyncUserSettings.GetVisibleColumnsList();

        /// <summary>
        /// The filters stay disabled and the type filter grid hidden until a file is loaded. The
        /// hidden-column lists must exist before any fill. The Escape handler is attached to
        /// PreviewKeyDown so it runs before the focused control sees the key.
        /// </summary>
        public ALDENORSyncWindow(IGRTCSyncALDENORManager ALDENORSyncManager)
        {
            InitializeComponent();

            _FileSyncManager = ALDENORSyncManager;
            InitializePrompts();

            // hide the types filters
            gridFilterElements.Visibility = Visibility.Collapsed;
            filterExpander.IsEnabled = false;

            _HiddenModelColumns = new List<GridViewColumn>();
            _HiddenFileColumns = new List<GridViewColumn>();

            // White pixels of the embedded PNG are made transparent, and the GDI bitmap is then
            // turned into a WPF BitmapSource. Any failure is swallowed and _FlagImg stays null.
            try
            {
                // create the sync flag image
                System.Drawing.Bitmap img = new System.Drawing.Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream("AdvanceSyncGTCUI21.Resources.SYNC_RED_FLAG.png"));
                if (img != null)
                {
                    img.MakeTransparent(System.Drawing.Color.White);
                }

                IntPtr h = img.GetHbitmap();
                _FlagImg = Imaging.CreateBitmapSourceFromHBitmap(h, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // GetHbitmap creates a new GDI object on every call and
                // CreateBitmapSourceFromHBitmap copies its pixels, so the handle is released at
                // once; without this, each window would hold one GDI object.
                NativeMethods.DeleteObject(h);
            }
            catch (Exception) { }

            // Runs before any file is set, so only Load is enabled and the title has no file name.
            UpdateControls();

            PreviewKeyDown += new KeyEventHandler(HandleEsc);
        }

        /// <summary>
        /// Re-reads the current file through the manager and rebuilds the grid while keeping the
        /// user's layout. The keys of the shown columns are captured first, the fill runs in
        /// refresh mode so existing grid columns stay in place, and the filter is reapplied. A
        /// non-zero init result clears the manager's file path and leaves the grid unchanged. Every
        /// exception is swallowed.
        /// </summary>
        public void Update()
        {
            try
            {
                if (_FileSyncManager != null)
                {
                    // The init result is cast to int and zero counts as success, both here and in
                    // btnLoad_MouseLeftButtonUp.
                    int res = (int)_FileSyncManager.init(false, false);

                    if (res != 0)
                    {
                        _FileSyncManager.setALDENORFilePath("");
                    }
                    else
                    {
                        // Captured before FillGridData because GetVisibleColumns reads the current
                        // header tags, which the refill leaves in the grid. For example, shown
                        // model columns tagged Length and Mark give the list Length,Mark.
                        _VisibleColumns = GetVisibleColumns().Split(',');

                        UpdateControls();
                        FillGridData(true);
                        FilterItems();
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Enables actions by whether _FileFullPath names an existing file. With a file, Apply,
        /// Report, Refresh and the filter expander are enabled and Load is disabled; without one,
        /// only Load is enabled. The title gets the file name appended. The modified date is the
        /// file's last write time, and the loaded date is today's date at the moment of the call,
        /// so a refresh updates it.
        /// </summary>
        private void UpdateControls()
        {
            try
            {
                bool bFileExists = File.Exists(_FileFullPath);

                // details panel
                btnApply.IsEnabled = bFileExists;
                btnReport.IsEnabled = bFileExists;
                filterExpander.IsEnabled = bFileExists;

                btnRefresh.IsEnabled = bFileExists;
                btnLoad.IsEnabled = !bFileExists;

                if (File.Exists(_FileFullPath))
                {
                    Title = _Title + " - " + Path.GetFileName(_FileFullPath);
                }
                else
                {
                    Title = _Title;
                }

                if (bFileExists == true)
                {
                    tbModifiedValue.Text = File.GetLastWriteTime(_FileFullPath).ToShortDateString();
                    tbLoadedValue.Text = DateTime.Now.ToShortDateString();
                }
                else
                {
                    tbLoadedValue.Text = "";
                    tbModifiedValue.Text = "";
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Fills every caption from the manager's user strings, falling back to the given defaults.
        /// The change filter boxes copy the legend texts, so the legends have to be set before
        /// them. A failure part-way leaves the remaining captions as they were.
        /// </summary>
        private void InitializePrompts()
        {
            try
            {
                _AddColsPrompt = GetPrompt(PromptsDefines.IDS_SYNC_ADD_COLUMN, "[T]Add Columns");
                _RemColsPrompt = GetPrompt(PromptsDefines.IDS_SYNC_REMOVE_COLUMN, "[T]Remove Columns");
                _ModelPrompt = GetPrompt(PromptsDefines.IDS_SYNC_MODEL, "[T]Model");
                _FileSufixPrompt = GetPrompt(PromptsDefines.IDS_SYNC_FILE, "[T]File");
                _Title = GetPrompt(PromptsDefines.IDS_SYNC_DLGBAR_CAPTION, "[T]Synchronization");

                // buttons
                btnApply.ButtonTextTitle = GetPrompt(PromptsDefines.IDS_SYNC_BTN_APPLY_ACTIONS, "[T]Apply All Actions");
                btnReport.ButtonTextTitle = GetPrompt(PromptsDefines.IDS_SYNC_BTN_REPORT_C, "[T]Report");
                btnLoad.ButtonTextTitle = GetPrompt(PromptsDefines.IDS_SYNC_BTN_LOAD_C, "[T]Load");
                btnRefresh.ButtonTextTitle = GetPrompt(PromptsDefines.IDS_SYNC_BTN_REFRESH_C, "[T]Refresh");
                btnApplyFilter.ButtonTextTitle = GetPrompt(PromptsDefines.IDS_SYNC_BTN_APPLY_FILTER, "[T]Apply Filter");

                filterExpander.Header = GetPrompt(PromptsDefines.IDS_SYNC_FILTER_C, "[T]Filter");

                tbModified.Text = GetPrompt(PromptsDefines.IDS_SYNC_BTN_LEGEND_MODIFIED, "[T]Modified:");
                tbLoaded.Text = GetPrompt(PromptsDefines.IDS_SYNC_DETAILS_FILELOADED, "[T]Loaded:");

                // buttons in filer changes
                tbLegendAppended.Text = GetPrompt(PromptsDefines.IDS_SYNC_BTN_LEGEND_APPENDED, "[T]Appended");
                tbLegendDeleted.Text = GetPrompt(PromptsDefines.IDS_SYNC_BTN_LEGEND_DELETED, "[T]Deleted");
                tbLegendModified.Text = GetPrompt(PromptsDefines.IDS_SYNC_BTN_LEGEND_MODIFIED, "[T]Modified");
                btnCheckAll.ButtonTextTitle = GetPrompt(PromptsDefines.IDS_SYNC_BTN_CHECK_ALL_C, "[T]Check All");
                btnClearAll.ButtonTextTitle = GetPrompt(PromptsDefines.IDS_SYNC_BTN_CLEAR_ALL_C, "[T]Clear All");

                // columns names
                tbElemType.Text = GetPrompt(PromptsDefines.IDS_SYNC_COLUMN_ELEM_TYPE, "[T]Element type");
                tbModelObj.Text = GetPrompt(PromptsDefines.IDS_SYNC_COLUMN_MODEL_OBJ, "[T]Model object");
                tbChange.Text = GetPrompt(PromptsDefines.IDS_SYNC_COLUMN_CHANGE, "[T]Change");
                tbStatus.Text = GetPrompt(PromptsDefines.IDS_SYNC_COLUMN_STATUS, "[T]Status");

                // filter changes
                cbAppended.Content = tbLegendAppended.Text;
                cbModified.Content = tbLegendModified.Text;
                cbDeleted.Content = tbLegendDeleted.Text;

                gbElements.Header = GetPrompt(PromptsDefines.IDS_SYNC_GROUPBOX_ELEMENTS, "[T]Elements");
                gbChanges.Header = GetPrompt(PromptsDefines.IDS_SYNC_GROUPBOX_CHANGES, "[T]Changes");

                // reset
                tbLoadedValue.Text = "";
                tbModifiedValue.Text = "";
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Rebuilds the element type filter as one ticked check box per entry of Types. Each box
        /// holds the type key in Tag, which FilterItems reads, and the display text as its content.
        /// Boxes fill four rows per column: with six types, the first four go to column 0, rows 0
        /// to 3, and the last two to column 1, rows 0 and 1. With Types null or empty the panel is
        /// left empty and its visibility is not changed.
        /// </summary>
        private void UpdateFiltersPanel()
        {
            // remove the types filters
            gridFilterItems.Children.Clear();

            // generate new items
            if (Types != null && Types.Count > 0)
            {
                // hide the filter for all elements
                string allElems;
                // When there is no all-elements type, the ignore marker becomes the value to skip,
                // so every type whose display text differs from the marker gets a box.
                if (!Types.TryGetValue("All elements", out allElems))
                {
                    allElems = _IgnoreThisRow;
                }
                gridFilterElements.Visibility = Visibility.Visible;


                int col = 0;
                int row = 0;
                foreach (KeyValuePair<string, string> entry in Types)
                {
                    if (entry.Value != allElems)
                    {
                        var v = new CheckBox();
                        v.Content = entry.Value;
                        v.Tag = entry.Key;
                        v.Margin = new Thickness(5, 0, 0, 0);
                        v.IsChecked = true;

                        gridFilterItems.Children.Add(v);
                        Grid.SetColumn(v, col);
                        Grid.SetRow(v, row);

                        ++row;
                        if (row == 4)
                        {
                            ++col;
                            row = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds one GridViewColumn per attribute, for either the file values or the model values,
        /// but only when that source's hidden list is empty. RefreshGridData clears these lists, so
        /// each fill builds a source's columns once. File columns get a header check box keyed by
        /// run name plus the file suffix, and cell check boxes bound to the cell's CheckStatus.
        /// Model columns get a plain text header that sorts on click and no cell check box.
        /// </summary>
        private void InitNewGridColumns(List<AttributeData> arrAttrData, bool fromFile, bool bDuringRefresh)
        {
            string fldPath = fromFile ? "FileValue" : "ModelValue";
            string sufix = fromFile ? " - " + _FileSufixPrompt : "";

            GridViewColumnHeader gvc;
            GridViewColumn gc;
            // One context menu instance is shared by every header, the XAML ones included, so
            // ContextMenu_Opened rebuilds its state each time it opens.
            ContextMenu ctxmenu = (ContextMenu)this.Resources["Header_ContextMenu"];

            if ((!fromFile && _HiddenModelColumns.Count == 0) || (fromFile && _HiddenFileColumns.Count() == 0))
            {
                // The loop index goes into the bindings, not a count of created columns. Each row
                // adds its cells in this same attribute order, so index i still addresses this
                // attribute's cell even though ElementType is skipped. For example, if ElementType
                // is attribute 0, the next column binds to [1].
                for (int i = 0; i < arrAttrData.Count(); ++i)
                {
                    // hide the element type column
                    if (arrAttrData[i].InternalName == "Element type")
                    {
                        continue;
                    }

                    gc = new GridViewColumn();
                    gvc = new GridViewColumnHeader();
                    gvc.ContextMenu = ctxmenu;
                    gvc.SizeChanged += GridViewColumnHeader_SizeChanged;
                    string fldKey = "";

                    // 1. one-time header creation;
                    // 2. initilialize GridViewColumn's CellTemplate;
                    // 3. initilialize GridViewColumn;
                    if (fromFile) // different behavior
                    {
                        // The key ends with the file suffix. It is stored on the header, the check
                        // box and the text block, so the menu, removal and settings code can read
                        // it from whichever of them is the header content.
                        fldKey = arrAttrData[i].RunName + _FileTagSufix;
                        gvc.Content = arrAttrData[i].RunName + sufix;
                        gvc.Tag = fldKey;

                        var cb = new CheckBox();
                        cb.Content = arrAttrData[i].RunName + sufix;
                        cb.Tag = fldKey;
                        cb.Checked += CheckBoxColumnHeader_CheckChanged;
                        cb.Unchecked += CheckBoxColumnHeader_CheckChanged;

                        var tb = new TextBlock();
                        tb.Text = arrAttrData[i].RunName + sufix;
                        tb.TextTrimming = TextTrimming.CharacterEllipsis;
                        tb.Tag = fldKey;
                        tb.Margin = new Thickness(0, 0, 15, 0);
                        tb.Background = Brushes.Transparent;

                        // The text block replaces the plain string set just before, so the header
                        // check box shows text trimmed with an ellipsis.
                        cb.Content = tb;
                        gvc.Content = cb;
                        // An unset Width is NaN, so the sum is also NaN and the header sizes to
                        // its content. GridViewColumnHeader_SizeChanged keeps it at least 80 wide.
                        gvc.Width = cb.Width + 30;
                    }
                    else
                    {
                        fldKey = arrAttrData[i].RunName;
                        gvc.Content = arrAttrData[i].RunName;
                        gvc.Tag = fldKey;

                        var tb = new TextBlock();
                        tb.Text = arrAttrData[i].RunName;
                        tb.TextTrimming = TextTrimming.CharacterEllipsis;
                        tb.Tag = fldKey;
                        tb.Margin = new Thickness(0, 0, 15, 0);
                        tb.Background = Brushes.Transparent;

                        // Only model headers sort on click. File headers hold a check box, whose
                        // click ticks the column's cells instead.
                        gvc.Click += SortClick;

                        gvc.Content = tb;
                        gvc.Width = tb.Width + 30;
                    }
                    gc.Header = gvc;

                    // Cells are ALDENORSyncListViewItem controls whose bindings index into the
                    // row item, so each row's data context must be a GridRowItem that can be
                    // indexed by attribute position.
                    FrameworkElementFactory factory = new FrameworkElementFactory(typeof(ALDENORSyncListViewItem));

                    // field image
                    factory.SetBinding(ALDENORSyncListViewItem.IconProperty, new Binding("[" + i.ToString() + "].Image"));

                    // field value
                    if (fromFile)
                    {
                        factory.SetBinding(ALDENORSyncListViewItem.CheckBoxCheckedProperty, new Binding("[" + i.ToString() + "].CheckStatus"));
                        factory.SetBinding(ALDENORSyncListViewItem.ListItemCbVisibilityProperty, new Binding("[" + i.ToString() + "].CheckBoxVisible"));
                        // Checked and Unchecked events that reach the cell control are handled
                        // with the cell as sender, which CheckBoxGridRow_CheckChanged casts.
                        factory.AddHandler(CheckBox.CheckedEvent, new RoutedEventHandler(CheckBoxGridRow_CheckChanged));
                        factory.AddHandler(CheckBox.UncheckedEvent, new RoutedEventHandler(CheckBoxGridRow_CheckChanged));
                    }
                    else
                    {
                        factory.SetValue(ALDENORSyncListViewItem.ListItemCbVisibilityProperty, Visibility.Collapsed);
                    }
                    factory.SetBinding(ALDENORSyncListViewItem.ListItemTextProperty, new Binding("[" + i.ToString() + "]." + fldPath));
                    // The column tag holds the internal name. The double-click and cell-check
                    // handlers compare it against each cell to find the index.
                    factory.SetValue(ALDENORSyncListViewItem.ColumnTagProperty, arrAttrData[i].InternalName);

                    DataTemplate dfb = new DataTemplate();
                    dfb.VisualTree = factory;
                    gc.CellTemplate = dfb;

                    // the hidden colomns are kept in two lists
                    // (hidden from model objects and hidden from element file)
                    if (_VisibleColumns.Contains(fldKey))
                    {
                        // A column is shown only on a first fill whose saved keys include its key.
                        // During a refresh, a column whose key is already shown is not built again.
                        if (!bDuringRefresh)
                        {
                            gridItems.Columns.Add(gc);
                        }
                    }
                    else
                    {
                        if (fromFile)
                        {
                            _HiddenFileColumns.Add(gc);
                        }
                        else
                        {
                            _HiddenModelColumns.Add(gc);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empties the grid and its sources. Both hidden lists are cleared so InitNewGridColumns
        /// builds columns again, every header check box of a shown column is unticked, and
        /// ItemsSource, Types and _GridItems become null. The shown columns themselves stay. Types
        /// and _GridItems must be rebuilt before anything reads them, which FillGridData does right
        /// after calling this.
        /// </summary>
        private void RefreshGridData()
        {
            // reset hidden columns names lists
            _HiddenModelColumns.Clear();
            _HiddenFileColumns.Clear();

            // reset columns checkboxes
            foreach (GridViewColumn col in gridItems.Columns)
            {
                if (col != null && col.Header is GridViewColumnHeader)
                {
                    GridViewColumnHeader colHeader = (GridViewColumnHeader)col.Header;

                    if (colHeader.Content is CheckBox)
                    {
                        ((CheckBox)colHeader.Content).IsChecked = false;
                    }
                }
            }

            // remove old grid data
            dgItems.ItemsSource = null;
            Types = null;
            _GridItems = null;
        }

        /// <summary>
        /// Rebuilds the rows from the manager. It reads the type keys and display names and the
        /// full attribute list, then marks per type which attributes that type's config uses.
        /// Columns come from the all-elements list, and each element becomes a GridRowItem with one
        /// GridCellItem per attribute. If the two type arrays or the three attribute arrays differ
        /// in length, the method returns early and the grid keeps a null source. Any exception,
        /// including a duplicate type key, is swallowed with the same result.
        /// </summary>
        private void FillGridData(bool bDuringRefresh = false)
        {
            try
            {
                RefreshGridData();

                Types = new Dictionary<string, string>();
                _GridItems = new List<GridRowItem>();
                Dictionary<string, List<AttributeData>> attributesData = new Dictionary<string, List<AttributeData>>();

                if (_FileSyncManager != null)
                {
                    // get all types
                    Array fileTypes, fileTypesDisplayed;
                    _FileSyncManager.getAllTypesData(out fileTypes, out fileTypesDisplayed);
                    int nSize = fileTypes.Length;
                    // Keys and display names are paired by position, so differing lengths would
                    // pair wrong names and the fill stops.
                    if (nSize != fileTypesDisplayed.Length)
                        return;

                    for (int i = 0; i < nSize; ++i)
                    {
                        Types.Add(fileTypes.GetValue(i).ToString(), fileTypesDisplayed.GetValue(i).ToString());
                    }

                    // get all known attributes
                    Array AttributesInternalNames, AttributesRunNames, AttributesHasBitmap;
                    _FileSyncManager.getAllAttributesData(out AttributesInternalNames, out AttributesRunNames, out AttributesHasBitmap);
                    int nAttributesCount = AttributesInternalNames.Length;
                    if (nAttributesCount != AttributesRunNames.Length || nAttributesCount != AttributesHasBitmap.Length)
                        return;

                    List<AttributeData> allAttributes = new List<AttributeData>();
                    bool bHasAllElements = Types.ContainsKey("All elements");

                    foreach (KeyValuePair<string, string> entry in Types)
                    {
                        Array knownAttributes;
                        _FileSyncManager.getConfigDataFor(entry.Key, out knownAttributes);

                        List<AttributeData> typeAttributes = new List<AttributeData>();
                        for (int i = 0; i < nAttributesCount; ++i)
                        {
                            AttributeData atData = new AttributeData();
                            atData.InternalName = AttributesInternalNames.GetValue(i).ToString();
                            atData.RunName = AttributesRunNames.GetValue(i).ToString();
                            atData.HasBitmap = (bool)AttributesHasBitmap.GetValue(i);
                            // IsUsed is true when the type's config contains this internal name.
                            // Every type's list still holds all attributes in the same order.
                            atData.IsUsed = Array.IndexOf(knownAttributes, AttributesInternalNames.GetValue(i)) >= 0;

                            typeAttributes.Add(atData);
                        }

                        // Columns use the all-elements list when that type exists. Otherwise the
                        // list of the last type enumerated is kept.
                        if (bHasAllElements)
                        {
                            if (entry.Key == "All elements")
                            {
                                allAttributes = typeAttributes;
                            }
                        }
                        else
                        {
                            allAttributes = typeAttributes;
                        }
                        attributesData.Add(entry.Key, typeAttributes);
                    }

                    // for all elements, get all attributes
                    // for an element type, get map between attribute internal name and attribute name
                    InitNewGridColumns(allAttributes, true, bDuringRefresh);
                    // File columns are built first, so all file columns are placed before all
                    // model columns, after the four built-in columns.
                    InitNewGridColumns(allAttributes, false, bDuringRefresh);

                    // fill grid
                    _AllElements = _FileSyncManager.getElementsFor(AttributesRunNames);

                    if (_AllElements != null)
                    {
                        foreach (TALLAVANSyncALDENORElement element in _AllElements)
                        {
                            GridRowItem xtraItem = new GridRowItem();
                            bool bVal = false;

                            xtraItem.CheckStatus = false;
                            // The Id comes from the element's ID and is the key later used to find
                            // the element again in _AllElements.
                            xtraItem.Id = element.ElementID.ObjectID;
                            xtraItem.CreationTime = element.ElementID.CreationTime;
                            xtraItem.Type = element.ElementType;
                            xtraItem.ElementStatus = element.ElementStatus;
                            xtraItem.ModelFolder = element.getFolderProperty(eAttributeSource.eFromHostApp);
                            xtraItem.FileFolder = element.getFolderProperty(eAttributeSource.eFromFile);
                            string modelVal;
                            // Rows whose type has no display name show the raw type key instead.
                            if (Types.TryGetValue(xtraItem.Type, out modelVal)) { }
                            else
                            {
                                modelVal = xtraItem.Type;
                            }

                            xtraItem.ModelColumnDisplayValue = modelVal;

                            string sChangedAttributes = "";
                            // Set when any attribute of the element has the accepted status. Rows
                            // without one get the flag image.
                            bool bLatestWasAccepted = false;
                            for (int i = 0; i < AttributesRunNames.Length; ++i)
                            {
                                string runName = AttributesRunNames.GetValue(i).ToString(); // the same for element and element type
                                string intName = AttributesInternalNames.GetValue(i).ToString();

                                GridCellItem colItem = new GridCellItem();
                                colItem.RunName = runName;
                                colItem.InternalName = intName;
                                // Both values are formatted by the manager for the grid, one from
                                // the host model and one from the file, using the run name as the
                                // key.
                                colItem.ModelValue = _FileSyncManager.getFormattedAttributeValue(runName, eAttributeSource.eFromHostApp, element, FormatFor.ffGrid);
                                colItem.FileValue = _FileSyncManager.getFormattedAttributeValue(runName, eAttributeSource.eFromFile, element, FormatFor.ffGrid);
                                colItem.AttributeStatus = element[runName];

                                // The comparison ignores case, so both X and x become empty.
                                if (string.Compare(colItem.ModelValue, _DummyValToReplace, true) == 0)
                                {
                                    colItem.ModelValue = "";
                                }
                                if (string.Compare(colItem.FileValue, _DummyValToReplace, true) == 0)
                                {
                                    colItem.FileValue = "";
                                }

                                if (colItem.AttributeStatus == eAttributeStatus.attAccepted)
                                {
                                    bLatestWasAccepted = true;
                                }

                                // there is no need to compute this if the element status isn't Modified (anymore)
                                if (xtraItem.ElementStatus == eElementStatus.esModified)
                                {
                                    // An attribute counts as changed only when the element is
                                    // modified and the attribute's status is not identical. It
                                    // then also needs one of these: a GARRONOJoint or
                                    // GARRONOGrid type, differing texts, or differing
                                    // sub-elements of a special attribute.
                                    // CheckSpecialAttributeChanged comes last in the condition, so
                                    // its manager calls run only when the earlier tests fail.
                                    if (colItem.AttributeStatus != eAttributeStatus.attIdentical)
                                    {
                                        if (xtraItem.Type == "GARRONOJoint" || xtraItem.Type == "GARRONOGrid"
                                            || colItem.FileValue != colItem.ModelValue
                                            || CheckSpecialAttributeChanged(colItem, xtraItem)
                                            )
                                        {
                                            // Each name is followed by a comma and a space. The
                                            // trailing separator is trimmed after the loop, so
                                            // Length, Mark, becomes Length, Mark.
                                            sChangedAttributes += runName + ", ";
                                        }
                                    }
                                }

                                // hide checkbox if needed
                                if (xtraItem.ElementStatus == eElementStatus.esFileOnly || xtraItem.ElementStatus == eElementStatus.esUnknown)
                                {
                                    // File-only and unknown rows get no cell check box, so none of
                                    // their cells can be ticked.
                                    colItem.CheckBoxVisible = Visibility.Collapsed;
                                }
                                else
                                {
                                    colItem.CheckBoxVisible = Visibility.Visible;
                                }

                                // add image if it's the case
                                try
                                {
                                    // Bitmaps are taken from the file side only. Both the
                                    // manager's handle and the copy made by GetHbitmap are deleted
                                    // after conversion. A failure here loses only the image, not
                                    // the row.
                                    if ((bool)AttributesHasBitmap.GetValue(i))
                                    {
                                        IntPtr hBmp = (IntPtr)_FileSyncManager.getBitmapFor(runName, eAttributeSource.eFromFile, element);

                                        if (hBmp != IntPtr.Zero)
                                        {
                                            System.Drawing.Bitmap img = System.Drawing.Image.FromHbitmap(hBmp);

                                            if (img != null)
                                            {
                                                img.MakeTransparent(System.Drawing.Color.White);
                                            }

                                            IntPtr h = img.GetHbitmap();
                                            colItem.Image = Imaging.CreateBitmapSourceFromHBitmap(h, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                                            NativeMethods.DeleteObject(h);
                                            img.Dispose();

                                            NativeMethods.DeleteObject(hBmp);
                                        }
                                    }
                                }
                                catch (Exception) { }

                                // One marked cell is enough to drop the whole row. FilterItems
                                // repeats the same test.
                                if (colItem.FileValue == _IgnoreThisRow || colItem.ModelValueForGridDisplay == _IgnoreThisRow)
                                {
                                    bVal = true;
                                }

                                xtraItem.Add(colItem);
                            }

                            if (!bLatestWasAccepted)
                            {
                                xtraItem.FlagImage = _FlagImg;
                            }

                            xtraItem.ChangedAttributesRunNames = sChangedAttributes.TrimEnd(' ').TrimEnd(',');
                            if (bVal == false)
                            {
                                _GridItems.Add(xtraItem);
                            }
                        }
                    }
                }

                // Shows all rows unfiltered. Callers that want the filter applied call FilterItems
                // afterwards, as Update does.
                dgItems.ItemsSource = _GridItems;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Finds the cell control under the pointer by walking visual parents. On a cell, the
        /// cell's tag selects the matching GridCellItem. A special attribute opens
        /// ALDENORSyncViewElements with one row per sub-element the manager returns; any other
        /// attribute passes the element to notifyElementDoubleClicked. Outside a cell, the selected
        /// row's element is passed to the manager instead. Elements are found by a linear search of
        /// _AllElements on ObjectID.
        /// </summary>
        private void dgItems_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                ALDENORSyncListViewItem item = GetAncestorByType(e.OriginalSource as DependencyObject, typeof(ALDENORSyncListViewItem)) as ALDENORSyncListViewItem;

                if (item != null)
                {
                    // Removing the file suffix lets the file and model cells of one attribute
                    // resolve to the same cell index.
                    string sTag = item.ColumnTag.Replace(_FileTagSufix, "");
                    GridRowItem src = (GridRowItem)item.DataContext;

                    if (src != null)
                    {
                        // find the column index
                        int index = -1;
                        bool found = false;
                        // The index counts cells until an internal name matches. If none matches,
                        // found stays false and the click does nothing.
                        foreach (GridCellItem cellItem in src)
                        {
                            ++index;
                            if (cellItem.InternalName == sTag)
                            {
                                found = true;
                                break;
                            }
                        }

                        if (found)
                        {
                            GridCellItem dataObj = src[index];

                            if (dataObj != null)
                            {
                                TALLAVANSyncALDENORElementArray repair = null;
                                Array attributeRunNames = null;

                                bool bSpecial = false;
                                if (_FileSyncManager != null)
                                {
                                    bSpecial = _FileSyncManager.isSpecialAttribute(dataObj.InternalName);
                                }

                                if (bSpecial)
                                {
                                    // getInfoForSpecialAttribute fills the sub-element names and
                                    // elements, which are used only when it returns true. With no
                                    // matching element, nothing opens.
                                    bool bHasSpecialInfo = false;
                                    if (_FileSyncManager != null && _AllElements != null && _AllElements.Count > 0)
                                    {
                                        TALLAVANSyncALDENORElement newSelElem = null;
                                        foreach (TALLAVANSyncALDENORElement elem in _AllElements)
                                        {
                                            if (elem.ElementID != null && src.Id == elem.ElementID.ObjectID)
                                            {
                                                newSelElem = elem;
                                                break;
                                            }
                                        }

                                        if (newSelElem != null)
                                        {
                                            bHasSpecialInfo = _FileSyncManager.getInfoForSpecialAttribute(newSelElem, dataObj.RunName, out attributeRunNames, out repair);
                                        }
                                    }

                                    // fetch repair list and steel object type
                                    if (bHasSpecialInfo)
                                    {
                                        List<GridRowItem> repairItems = new List<GridRowItem>();
                                        List<AttributeData> attributeRunNameList = new List<AttributeData>();

                                        // Sub-element attributes use the run name as their
                                        // internal name too, since the manager supplies one name
                                        // per attribute.
                                        for (int i = 0; i < attributeRunNames.Length; ++i)
                                        {
                                            AttributeData atData = new AttributeData();
                                            atData.InternalName = attributeRunNames.GetValue(i).ToString();
                                            atData.RunName = attributeRunNames.GetValue(i).ToString();
                                            atData.IsUsed = true;
                                            atData.HasBitmap = false;

                                            attributeRunNameList.Add(atData);
                                        }

                                        foreach (TALLAVANSyncALDENORElement repairElement in repair)
                                        {
                                            GridRowItem repairItem = new GridRowItem();

                                            repairItem.Type = repairElement.ElementType;
                                            repairItem.ElementStatus = repairElement.ElementStatus;

                                            for (int i = 0; i < attributeRunNames.Length; ++i)
                                            {
                                                string runName = attributeRunNames.GetValue(i).ToString(); // the same for element and element type

                                                GridCellItem colItem = new GridCellItem();
                                                colItem.RunName = runName;
                                                colItem.InternalName = runName;
                                                colItem.ModelValue = _FileSyncManager.getFormattedAttributeValue(runName, eAttributeSource.eFromHostApp, repairElement, FormatFor.ffGrid);
                                                colItem.FileValue = _FileSyncManager.getFormattedAttributeValue(runName, eAttributeSource.eFromFile, repairElement, FormatFor.ffGrid);
                                                colItem.AttributeStatus = repairElement[runName];

                                                repairItem.Add(colItem);
                                            }

                                            repairItems.Add(repairItem);
                                        }

                                        // The details window is modal and owned by this window, so
                                        // the grid waits until it closes.
                                        new ALDENORSyncViewElements(this, repairItems, attributeRunNameList, eAttributeSource.eFromHostApp, dataObj.AttributeStatus) { Owner = this }.ShowDialog();
                                    }
                                }
                                else
                                {
                                    if (_FileSyncManager != null && _AllElements != null && _AllElements.Count > 0)
                                    {
                                        TALLAVANSyncALDENORElement newSelElem = null;
                                        foreach (TALLAVANSyncALDENORElement elem in _AllElements)
                                        {
                                            if (elem.ElementID != null && src.Id == elem.ElementID.ObjectID)
                                            {
                                                newSelElem = elem;
                                                break;
                                            }
                                        }

                                        if (newSelElem != null)
                                        {
                                            _FileSyncManager.notifyElementDoubleClicked(newSelElem);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // select the corresponding object if it exists
                    var list = sender as ListView;

                    // No cell control was under the pointer, so the selected row is used instead.
                    if (list != null && list.SelectedItem != null && list.SelectedItem is GridRowItem)
                    {
                        GridRowItem src = (GridRowItem)list.SelectedItem;

                        if (src != null)
                        {
                            TALLAVANSyncALDENORElement newSelElem = null;
                            foreach (TALLAVANSyncALDENORElement elem in _AllElements)
                            {
                                if (elem.ElementID != null && src.Id == elem.ElementID.ObjectID)
                                {
                                    newSelElem = elem;
                                    break;
                                }
                            }

                            if (newSelElem != null)
                            {
                                _FileSyncManager.notifyElementDoubleClicked(newSelElem);
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Ticks every type and change filter box. The grid changes only when Apply Filter runs
        /// FilterItems.
        /// </summary>
        private void btnCheckAll_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // for all elements tabs
            CheckFilterItems(true);
        }

        /// <summary>
        /// Unticks every filter box. As with Check All, the grid changes only on Apply Filter.
        /// </summary>
        private void btnClearAll_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // for all elements tabs
            CheckFilterItems(false);
        }

        /// <summary>
        /// Filters using whatever boxes are ticked in both filter groups at this moment.
        /// </summary>
        private void btnApplyFilter_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FilterItems();
        }

        /// <summary>
        /// Lets the user pick an .smlx file, hands its path to the manager and calls init with true
        /// as the second argument. A non-zero result clears the path in both places, resets the
        /// grid and reports an error. restoreSettingsOnLoad runs whether init succeeded or not. On
        /// success the grid is filled in first-fill mode, so the saved visible columns are shown,
        /// and the type filter is built afterwards because it reads the Types that FillGridData
        /// fills. Cancelling the dialog changes nothing.
        /// </summary>
        private void btnLoad_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                OpenFileDialog fd = new OpenFileDialog();
                fd.DefaultExt = ".smlx";
                fd.Filter = "Steel markup language (*.smlx)|*.smlx";
                bool bLoadFileOK = true;

                if (fd.ShowDialog(this).GetValueOrDefault())
                {
                    // load file in buffer and read it
                    _FileFullPath = fd.FileName;

                    if (_FileSyncManager != null)
                    {
                        _FileSyncManager.setALDENORFilePath(_FileFullPath);
                        int nResult = (int)_FileSyncManager.init(false, true);

                        if (nResult != 0)
                        {
                            _FileSyncManager.setALDENORFilePath("");
                            _FileFullPath = "";
                            bLoadFileOK = false;
                        }
                        _FileSyncManager.restoreSettingsOnLoad();
                    }

                    if (bLoadFileOK)
                    {
                        UpdateControls();
                        FillGridData();
                        UpdateFiltersPanel(); // after
                    }
                    else
                    {
                        // The grid is emptied and the controls then reflect the cleared path,
                        // leaving only Load enabled.
                        RefreshGridData();
                        UpdateControls(); // after
                        MessageBox.Show(GetPrompt(PromptsDefines.IDS_ERRMSG_BAD_FILE, "The .smlx file couldn't be loaded!"), "", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Depending on the manager's host check, either reloads here through Update or leaves the
        /// reload to RefreshHostAppModel.
        /// </summary>
        private void btnRefresh_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (!_FileSyncManager.isUsedFromRevit())
                {
                    Update();
                }
                else
                {
                    _FileSyncManager.RefreshHostAppModel();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Hands the ticked changes to the manager: each ticked cell marks its attribute accepted on
        /// the element of its row, and the manager passes the accepted changes to the host, which
        /// refreshes the window once they are made. Errors are swallowed.
        /// </summary>
        private void btnApply_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                foreach (GridRowItem row in _GridItems)
                {
                    TALLAVANSyncALDENORElement element = _AllElements.FirstOrDefault(elem => elem.ElementID != null && elem.ElementID.ObjectID == row.Id);
                    foreach (GridCellItem cell in row)
                    {
                        if (element != null && cell.CheckStatus)
                        {
                            element[cell.RunName] = eAttributeStatus.attAccepted;
                        }
                    }
                }
                _FileSyncManager.applyChanges();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Report generation is left wholly to the manager, and errors are swallowed.
        /// </summary>
        private void btnReport_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                _FileSyncManager.generateReport();
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Applies a file-column header tick to the same cell in every row now displayed, which
        /// after filtering may be fewer than all rows, and clears their flags. The cell index is
        /// found by run name in the first row of _GridItems, after the suffix is removed:
        /// Length#ALDENOR# becomes Length. With no rows or no match, nothing changes. The list is
        /// then redrawn.
        /// </summary>
        private void CheckBoxColumnHeader_CheckChanged(object sender, RoutedEventArgs e)
        {
            CheckBox colHeader = ((CheckBox)sender);

            if (colHeader != null && colHeader.Tag != null)
            {
                var bVal = colHeader.IsChecked.Value;
                string sTag = colHeader.Tag.ToString().Replace(_FileTagSufix, "");

                if (_GridItems.Count() > 0)
                {
                    // find the column index
                    GridRowItem xtraItem = _GridItems[0]; // same configuration for all grid items
                    int index = -1;
                    bool found = false;
                    foreach (GridCellItem cellItem in xtraItem)
                    {
                        ++index;
                        if (cellItem.RunName == sTag)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (found)
                    {
                        // set the correct value to each element's cell
                        foreach (GridRowItem gridItem in dgItems.ItemsSource)
                        {
                            gridItem[index].CheckStatus = bVal;
                            gridItem.FlagImage = null;
                        }
                        dgItems.Items.Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// The status header box sets the row flag and every cell of every displayed row, and
        /// clears the flags. It then sets the header check box of every shown and hidden file
        /// column to the same value. Each header whose state changes raises its own
        /// CheckBoxColumnHeader_CheckChanged, which sets that column's cells again to the same
        /// value.
        /// </summary>
        private void CheckBoxStatus_CheckChanged(object sender, RoutedEventArgs e)
        {
            CheckBox cbStatus = (CheckBox)sender;

            try
            {
                if (cbStatus != null)
                {
                    bool bVal = cbStatus.IsChecked.Value;

                    foreach (GridRowItem item in dgItems.ItemsSource)
                    {
                        item.CheckStatus = bVal;
                        item.FlagImage = null;

                        foreach (GridCellItem colItem in item)
                        {
                            colItem.CheckStatus = bVal;
                        }
                    }

                    // mirror changes to columns check boxes
                    for (int i = 0; i < gridItems.Columns.Count; ++i)
                    {
                        GridViewColumn col = gridItems.Columns[i];

                        if (col != null)
                        {
                            if (col.Header != null)
                            {
                                if (col.Header is GridViewColumnHeader)
                                {
                                    GridViewColumnHeader colHeader = (GridViewColumnHeader)col.Header;

                                    if (colHeader != null)
                                    {
                                        if (colHeader.Content != null)
                                        {
                                            if (colHeader.Content is CheckBox)
                                            {
                                                ((CheckBox)((GridViewColumnHeader)col.Header).Content).IsChecked = bVal;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // reset hidden columns too
                    for (int i = 0; i < _HiddenFileColumns.Count; ++i)
                    {
                        GridViewColumn col = _HiddenFileColumns[i];

                        if (col != null)
                        {
                            if (((GridViewColumnHeader)col.Header).Content is CheckBox)
                            {
                                ((CheckBox)((GridViewColumnHeader)col.Header).Content).IsChecked = bVal;
                            }
                        }
                    }

                    dgItems.Items.Refresh();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Handles a cell tick in a file column. The index is found in the first row by internal
        /// name or run name. If the clicked row is part of the selection, the value goes to that
        /// cell of every selected row, so several rows can be ticked at once; otherwise only the
        /// clicked row changes. The new value comes from which routed event fired, not from reading
        /// a check box.
        /// </summary>
        private void CheckBoxGridRow_CheckChanged(object sender, RoutedEventArgs e)
        {
            ALDENORSyncListViewItem item = (ALDENORSyncListViewItem)sender;

            if (item != null)
            {
                string sTag = item.ColumnTag.Replace(_FileTagSufix, "");

                // find the column index
                int index = -1;
                bool found = false;
                if (_GridItems.Count() > 0)
                {
                    GridRowItem xtraItem = _GridItems[0]; // same configuration for all grid items

                    foreach (GridCellItem cellItem in xtraItem)
                    {
                        ++index;
                        if (cellItem.InternalName == sTag || cellItem.RunName == sTag)
                        {
                            found = true;
                            break;
                        }
                    }
                }

                if (found)
                {
                    GridRowItem src = (GridRowItem)item.DataContext;
                    bool bChecked = e.RoutedEvent == CheckBox.CheckedEvent;

                    System.Collections.IList selectedItems = dgItems.SelectedItems;

                    if (selectedItems != null && selectedItems.Contains(src))
                    {
                        foreach (GridRowItem xtraItem in selectedItems)
                        {
                            if (xtraItem != null)
                            {
                                xtraItem[index].CheckStatus = bChecked;

                                // clean up flag
                                if (xtraItem.FlagImage != null && xtraItem[index].CheckBoxVisible == Visibility.Visible)
                                {
                                    // In a multi-row tick, a row loses its flag only when this
                                    // cell's check box is visible, so file-only and unknown rows
                                    // keep theirs.
                                    xtraItem.FlagImage = null;
                                }
                            }
                        }

                        CollectionViewSource.GetDefaultView(dgItems.ItemsSource).Refresh();
                    }
                    else
                    {
                        // For a single row, the view is refreshed only when a flag had to be
                        // cleared.
                        src[index].CheckStatus = bChecked;

                        // clean up flag
                        if (src.FlagImage != null)
                        {
                            src.FlagImage = null;
                            CollectionViewSource.GetDefaultView(dgItems.ItemsSource).Refresh();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A row's status box copies its value to every cell of that row, or of every selected row
        /// when the clicked row is selected, and clears their flags. In the single-row case the
        /// row's own CheckStatus is not set here: the IsChecked binding in the cell template
        /// carries it, since CheckBox.IsChecked binds two-way by default.
        /// </summary>
        private void RowStatus_CheckChanged(object sender, RoutedEventArgs e)
        {
            CheckBox rowCheck = (CheckBox)sender;

            if (rowCheck != null)
            {
                bool bVal = rowCheck.IsChecked.Value;
                GridRowItem src = (GridRowItem)rowCheck.DataContext;

                if (src != null)
                {
                    // there is no way to register only to Attribute status check boxes checked changed on multiselect...
                    // so we need to do it manually... (and we need a new reference for ckecked changed)
                    // ... the same for a single selection :)
                    System.Collections.IList selectedItems = dgItems.SelectedItems;
                    if (selectedItems != null && selectedItems.Contains(src))
                    {
                        foreach (GridRowItem xtraItem in selectedItems)
                        {
                            if (xtraItem != null)
                            {
                                xtraItem.CheckStatus = bVal;
                                xtraItem.FlagImage = null;

                                foreach (GridCellItem colItem in xtraItem)
                                {
                                    colItem.CheckStatus = bVal;
                                }
                            }
                        }
                    }
                    else
                    {
                        src.FlagImage = null;
                        foreach (GridCellItem colItem in src)
                        {
                            colItem.CheckStatus = bVal;
                        }
                    }

                    CollectionViewSource.GetDefaultView(dgItems.ItemsSource).Refresh();
                }
            }
        }

        /// <summary>
        /// Moves a hidden column back into the grid, at the end. The parent submenu's Tag picks the
        /// list: ALDENOR selects the file columns, any other value the model columns. The clicked
        /// item's Tag, set by AddMenuItemColumns, is compared with the tag of each column's header
        /// content, and only the first match is moved.
        /// </summary>
        private void AddColumn(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender != null && sender.GetType() == typeof(MenuItem))
                {
                    MenuItem item = (MenuItem)sender;
                    string colName = item.Tag.ToString();

                    if (item.Parent != null && item.Parent.GetType() == typeof(MenuItem))
                    {
                        MenuItem parent = (MenuItem)item.Parent;
                        List<GridViewColumn> li = parent.Tag.ToString() == "ALDENOR" ? _HiddenFileColumns : _HiddenModelColumns;

                        for (int i = 0; i < li.Count; ++i)
                        {
                            if (li[i] != null)
                            {
                                GridViewColumn col = li[i];

                                if (col.Header != null)
                                {
                                    string sTag = "";
                                    if (((GridViewColumnHeader)col.Header).Content is CheckBox)
                                    {
                                        sTag = ((CheckBox)((GridViewColumnHeader)col.Header).Content).Tag.ToString();
                                    }
                                    else if (((GridViewColumnHeader)col.Header).Content is TextBlock)
                                    {
                                        sTag = ((TextBlock)((GridViewColumnHeader)col.Header).Content).Tag.ToString();
                                    }
                                    else
                                    {
                                        sTag = ((GridViewColumnHeader)col.Header).Tag.ToString();
                                    }

                                    if (sTag == colName)
                                    {
                                        gridItems.Columns.Add(col);
                                        li.RemoveAt(i);

                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Hides the column whose index ContextMenu_Opened stored in the menu's Tag. Index 0 and
        /// indexes outside the current column range are ignored, so the first column is never
        /// hidden. The key read from the header content picks the list: keys ending with the file
        /// suffix go to the file list, all others to the model list. The key is read before the
        /// column leaves the grid.
        /// </summary>
        private void RemoveColumn(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = (MenuItem)sender;

                if (item != null && item.Parent != null && item.Parent.GetType() == typeof(ContextMenu) && ((ContextMenu)item.Parent).Tag != null)
                {
                    int nIndex = -1;
                    if (!int.TryParse(((ContextMenu)item.Parent).Tag.ToString(), out nIndex))
                    {
                        nIndex = -1;
                    }

                    if (nIndex > 0 && nIndex < gridItems.Columns.Count)
                    {
                        GridViewColumn col = gridItems.Columns[nIndex];

                        string sTag = "";
                        if (((GridViewColumnHeader)col.Header).Content is CheckBox)
                        {
                            CheckBox cb = (CheckBox)((GridViewColumnHeader)col.Header).Content;
                            if (cb.Content is TextBlock)
                            {
                                sTag = ((TextBlock)cb.Content).Tag.ToString();
                            }
                            else
                            {
                                sTag = cb.Tag.ToString();
                            }
                        }
                        else if (((GridViewColumnHeader)col.Header).Content is TextBlock)
                        {
                            sTag = ((TextBlock)((GridViewColumnHeader)col.Header).Content).Tag.ToString();
                        }
                        else
                        {
                            sTag = ((GridViewColumnHeader)col.Header).Tag.ToString();
                        }

                        if (sTag != null)
                        {
                            if (!sTag.EndsWith(_FileTagSufix))
                            {
                                _HiddenModelColumns.Add(gridItems.Columns[nIndex]);
                            }
                            else
                            {
                                _HiddenFileColumns.Add(gridItems.Columns[nIndex]);
                            }

                            gridItems.Columns.RemoveAt(nIndex);
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Rebuilds the shared header menu each time it opens. Captions are set, and both add
        /// submenus are refilled from the hidden lists and disabled when empty; the parent add
        /// entry is disabled when both are. For a header target, the clicked column's index is
        /// stored in the menu's Tag for RemoveColumn, or -1 when the header has no column. The
        /// remove entry is disabled when the column key contains [F].
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender != null && sender.GetType() == typeof(ContextMenu))
                {
                    ContextMenu cm = (ContextMenu)sender;
                    if (cm.Items.Count > 1)
                    {
                        MenuItem addColMenu = (MenuItem)cm.Items[0];
                        MenuItem remColMenu = (MenuItem)cm.Items[1];

                        if (remColMenu != null)
                        {
                            remColMenu.Header = _RemColsPrompt;
                        }

                        // The submenus are cleared from the parent and added back as the same
                        // objects, file first and then model, so their XAML tags still tell
                        // AddColumn which list to use.
                        if (addColMenu != null && addColMenu.Items.Count > 1)
                        {
                            addColMenu.Header = _AddColsPrompt;

                            MenuItem fileCols = (MenuItem)addColMenu.Items[0];
                            MenuItem modelCols = (MenuItem)addColMenu.Items[1];

                            if (modelCols != null)
                            {
                                modelCols.Header = _ModelPrompt;
                                AddMenuItemColumns(false, ref modelCols);
                            }
                            if (fileCols != null)
                            {
                                fileCols.Header = _FileSufixPrompt;
                                AddMenuItemColumns(true, ref fileCols);
                            }

                            addColMenu.Items.Clear();
                            addColMenu.Items.Add(fileCols);
                            addColMenu.Items.Add(modelCols);
                            fileCols.IsEnabled = fileCols.Items.Count > 0;
                            modelCols.IsEnabled = modelCols.Items.Count > 0;
                            addColMenu.IsEnabled = fileCols.Items.Count > 0 || modelCols.Items.Count > 0;
                        }
                    }

                    if (cm.PlacementTarget != null)
                    {
                        string sTag = "";
                        // A check box target supplies its tag directly. Only a header target
                        // updates the stored column index.
                        if (cm.PlacementTarget.GetType() == typeof(CheckBox))
                        {
                            sTag = ((CheckBox)cm.PlacementTarget).Tag.ToString();
                        }
                        else if (cm.PlacementTarget.GetType() == typeof(GridViewColumnHeader))
                        {
                            GridViewColumnHeader colHeader = (GridViewColumnHeader)cm.PlacementTarget;
                            GridViewColumn col = colHeader.Column;
                            int index = -1;
                            if (col != null)
                            {
                                index = gridItems.Columns.IndexOf(col);
                            }
                            ((ContextMenu)sender).Tag = index;

                            if (((GridViewColumnHeader)col.Header).Content is CheckBox)
                            {
                                CheckBox cb = (CheckBox)((GridViewColumnHeader)col.Header).Content;
                                if (cb.Content is TextBlock)
                                {
                                    sTag = ((TextBlock)cb.Content).Tag.ToString();
                                }
                                else
                                {
                                    sTag = cb.Tag.ToString();
                                }
                            }
                            else if (((GridViewColumnHeader)col.Header).Content is TextBlock)
                            {
                                sTag = ((TextBlock)((GridViewColumnHeader)col.Header).Content).Tag.ToString();
                            }
                            else
                            {
                                sTag = colHeader.Tag.ToString();
                            }
                        }

                        if (sTag.Contains("[F]") && cm.Items.Count > 1)
                        {
                            ((MenuItem)((ContextMenu)sender).Items[1]).IsEnabled = false;
                        }
                        else if (((ContextMenu)sender).Items.Count > 1)
                        {
                            ((MenuItem)((ContextMenu)sender).Items[1]).IsEnabled = true;
                        }
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shrinks the window by the filter grid's height so the list keeps its size. When that
        /// grid has no measured height yet, a fixed 131 is used instead.
        /// </summary>
        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            if (((Grid)filterExpander.Content).ActualHeight > 0)
            {
                this.Height = this.ActualHeight - ((Grid)filterExpander.Content).ActualHeight;
            }
            else
            {
                this.Height = this.ActualHeight - 131;
            }
        }

        /// <summary>
        /// Grows the window by the filter grid's height, or by the same fixed 131 when it is not
        /// measured yet, mirroring Expander_Collapsed.
        /// </summary>
        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            if (((Grid)filterExpander.Content).ActualHeight > 0)
            {
                this.Height = this.ActualHeight + ((Grid)filterExpander.Content).ActualHeight;
            }
            else
            {
                this.Height = this.ActualHeight + 131;
            }
        }

        /// <summary>
        /// Keeps every column at least 80 wide. A header shrunk below that has its column width
        /// reset to 80.
        /// </summary>
        private void GridViewColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender != null && sender is GridViewColumnHeader)
            {
                GridViewColumnHeader colHeader = (GridViewColumnHeader)sender;

                if (e.NewSize.Width < 80) // some random min value
                {
                    colHeader.Column.Width = 80;
                }
            }
        }

        /// <summary>
        /// Escape closes the window, and the key is marked handled so no child control acts on it.
        /// </summary>
        private void HandleEsc(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Saves the shown column keys only if a file was loaded, so closing without a file keeps
        /// the previous settings. The manager is always told that the dialog closed.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (_FileFullPath != "")
            {
                try
                {
                    ALDENORSyncUserSettings.SetVisibleColumnsList(GetVisibleColumns());
                }
                catch (Exception) { }
            }
            _FileSyncManager.notifyDlgBarClosed();
        }
        /// <summary>
        /// Sorts the list on one column at a time, removing the previous adorner and sort
        /// descriptions first. A second click on the same column flips ascending to descending, and
        /// a third flips back, because the direction is compared with the previous adorner's. The
        /// sort property is the ModelValue of the column's cell, found in the row by the run name in
        /// the header tag, unless the tag starts with [F]; then the rest of the tag is the property
        /// path.
        /// </summary>
        private void SortClick(object sender, RoutedEventArgs e)
        {
            try
            {
                GridViewColumnHeader column = (sender as GridViewColumnHeader);
                string sortBy = "ModelValue";

                if (column.Tag.ToString().StartsWith("[F]"))
                {
                    sortBy = column.Tag.ToString().Replace("[F]", "");
                }
                else
                {
                    sortBy = "[" + _GridItems[0].FindIndex(cell => cell.RunName == column.Tag.ToString()) + "]." + sortBy;
                }

                if (_CurSortCol != null)
                {
                    // The adorner must be removed from the layer of the header it was added to,
                    // which is why the previous header is kept.
                    AdornerLayer.GetAdornerLayer(_CurSortCol).Remove(_CurAdorner);
                    dgItems.Items.SortDescriptions.Clear();
                }

                ListSortDirection dir = ListSortDirection.Ascending;
                if (_CurSortCol == column && _CurAdorner.Direction == dir)
                {
                    dir = ListSortDirection.Descending;
                }

                _CurSortCol = column;
                _CurAdorner = new SortAdorner(_CurSortCol, dir);
                AdornerLayer.GetAdornerLayer(_CurSortCol).Add(_CurAdorner);
                dgItems.Items.SortDescriptions.Add(new SortDescription(sortBy, dir));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Ticks or unticks every type and change filter box. Every child of both grids is cast to
        /// a check box.
        /// </summary>
        private void CheckFilterItems(bool bCheck)
        {
            foreach (var v in gridFilterItems.Children)
            {
                ((CheckBox)v).IsChecked = bCheck;
            }

            foreach (var v in gridFilterChanges.Children)
            {
                ((CheckBox)v).IsChecked = bCheck;
            }
        }

        /// <summary>
        /// Builds the displayed list from _GridItems. A row passes when its status is among the
        /// ticked changes, its type key is among the ticked types, and none of its cells holds the
        /// ignore marker. Appended maps to esFileOnly, Modified to esModified and Deleted to
        /// esHostAppOnly, so rows with any other status, such as esUnknown, never pass. With no
        /// type box or no change box ticked, the grid is empty.
        /// </summary>
        private void FilterItems()
        {
            try
            {
                List<eElementStatus> wantedStatus = new List<eElementStatus>();
                if (cbAppended.IsChecked.GetValueOrDefault())
                {
                    wantedStatus.Add(eElementStatus.esFileOnly);
                }
                if (cbModified.IsChecked.GetValueOrDefault())
                {
                    wantedStatus.Add(eElementStatus.esModified);
                }
                if (cbDeleted.IsChecked.GetValueOrDefault())
                {
                    wantedStatus.Add(eElementStatus.esHostAppOnly);
                }

                List<string> wantedTypes = new List<string>();
                foreach (CheckBox cb in gridFilterItems.Children)
                {
                    if (cb.IsChecked.GetValueOrDefault() && cb.Tag != null)
                    {
                        wantedTypes.Add(cb.Tag.ToString());
                    }
                }

                // remove undisplayed types and unwanted status
                List<GridRowItem> newGridItems = new List<GridRowItem>();
                foreach (GridRowItem gi in _GridItems)
                {
                    if (wantedStatus.Contains(gi.ElementStatus) && wantedTypes.Contains(gi.Type)
                        && !(gi.FirstOrDefault(gci => gci.FileValue == _IgnoreThisRow || gci.ModelValueForGridDisplay == _IgnoreThisRow) != null))
                    {
                        newGridItems.Add(gi);
                    }
                }

                // update new grid objects
                dgItems.ItemsSource = null;
                dgItems.ItemsSource = newGridItems;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Fills a submenu with one item per hidden column of the chosen source, taking the caption
        /// and key from the header content. The key becomes the item's Tag, which AddColumn
        /// matches. The menu parameter is never reassigned, so the caller's menu is filled in
        /// place.
        /// </summary>
        private void AddMenuItemColumns(bool bFromFile, ref MenuItem menu)
        {
            menu.Items.Clear();

            List<GridViewColumn> li = bFromFile ? _HiddenFileColumns : _HiddenModelColumns;

            for (int i = 0; i < li.Count; ++i)
            {
                if (li[i] != null)
                {
                    GridViewColumn col = li[i];

                    if (col.Header != null)
                    {
                        MenuItem item = new MenuItem();

                        if (((GridViewColumnHeader)col.Header).Content is CheckBox)
                        {
                            var refCB = (CheckBox)((GridViewColumnHeader)col.Header).Content;

                            if (refCB.Content is TextBlock)
                            {
                                TextBlock refTB = (TextBlock)((CheckBox)((GridViewColumnHeader)col.Header).Content).Content;
                                item.Header = refTB.Text;
                                item.Tag = refTB.Tag.ToString();
                            }
                            else
                            {
                                item.Header = refCB.Content.ToString();
                                item.Tag = refCB.Tag.ToString();
                            }
                        }
                        else if (((GridViewColumnHeader)col.Header).Content is TextBlock)
                        {
                            TextBlock refTB = (TextBlock)((GridViewColumnHeader)col.Header).Content;
                            item.Header = refTB.Text;
                            item.Tag = refTB.Tag.ToString();
                        }
                        else
                        {
                            item.Header = ((GridViewColumnHeader)col.Header).Content.ToString();
                            item.Tag = ((GridViewColumnHeader)col.Header).Tag.ToString();
                        }
                        item.Click += AddColumn;

                        menu.Items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the manager's user string for a non-zero id, with every ampersand removed. When
        /// that string is empty, or there is no manager, the default is returned with [T] removed:
        /// [T]Load gives Load. If the manager call throws, the empty string is returned, not the
        /// default.
        /// </summary>
        public string GetPrompt(int nId, string strDefaultValue)
        {
            string strVal = "";
            try
            {
                if (_FileSyncManager != null && nId != 0)
                {
                    strVal = _FileSyncManager.getUserString(nId);
                    strVal = strVal.Replace(@"&", "");
                }
                if (string.IsNullOrEmpty(strVal))
                {
                    strVal = strDefaultValue.Replace(@"[T]", "");
                }
            }
            catch (Exception) { }

            return strVal;
        }

        /// <summary>
        /// Joins the header Tag of every shown column with commas, skipping headers without a tag
        /// and keys that start with [F]. Model keys are plain run names and file keys carry the
        /// file suffix, so Length and Length#ALDENOR# give Length,Length#ALDENOR#. The built-in
        /// XAML columns carry [F] tags and are never listed.
        /// </summary>
        private string GetVisibleColumns()
        {
            string visibleColumns = "";
            try
            {
                foreach (GridViewColumn gvc in gridItems.Columns)
                {
                    if (gvc.Header is GridViewColumnHeader)
                    {
                        GridViewColumnHeader gvch = (GridViewColumnHeader)gvc.Header;
                        string colName = "";

                        if (gvch.Tag != null)
                        {
                            colName = gvch.Tag.ToString();
                        }

                        if (colName != "" && !colName.StartsWith("[F]"))
                        {
                            visibleColumns += colName + ",";
                        }
                    }
                }
            }
            catch (Exception) { }

            return visibleColumns.TrimEnd(',');
        }

        // find the first visual ancestor of the appropriate type of a given element
        public static DependencyObject GetAncestorByType(DependencyObject element, Type type)
        {
            // The element itself counts as a match, and the type must match exactly, so a subclass
            // does not. Walking past the root returns null.
            if (element == null)
                return null;
            if (element.GetType() == type)
                return element;
            return GetAncestorByType(System.Windows.Media.VisualTreeHelper.GetParent(element), type);
        }

        /// <summary>
        /// Tells FillGridData whether a special attribute differs by comparing its sub-elements.
        /// The row's element is found by Id, the manager supplies the sub-elements and their
        /// attribute names, and the method returns true at the first attribute whose model and file
        /// texts differ. Non-special attributes, a missing element, no sub-element info or any
        /// exception give false. These texts are compared as formatted, without the X blanking the
        /// grid cells get.
        /// </summary>
        private bool CheckSpecialAttributeChanged(GridCellItem cellData, GridRowItem rowData)
        {
            try
            {
                bool bSpecial = false;
                if (_FileSyncManager != null)
                {
                    bSpecial = _FileSyncManager.isSpecialAttribute(cellData.InternalName);
                }

                // fetch repair list and steel object type
                if (bSpecial && _FileSyncManager != null && _AllElements != null && _AllElements.Count > 0)
                {
                    TALLAVANSyncALDENORElement newSelElem = null;
                    foreach (TALLAVANSyncALDENORElement elem in _AllElements)
                    {
                        if (elem.ElementID != null && rowData.Id == elem.ElementID.ObjectID)
                        {
                            newSelElem = elem;
                            break;
                        }
                    }

                    Array attributeRunNames = null;
                    TALLAVANSyncALDENORElementArray repair = null;
                    if (newSelElem != null && _FileSyncManager.getInfoForSpecialAttribute(newSelElem, cellData.RunName, out attributeRunNames, out repair))
                    {
                        foreach (TALLAVANSyncALDENORElement repairElement in repair)
                        {
                            GridRowItem repairItem = new GridRowItem();

                            repairItem.Type = repairElement.ElementType;
                            repairItem.ElementStatus = repairElement.ElementStatus;

                            for (int i = 0; i < attributeRunNames.Length; ++i)
                            {
                                string runName = attributeRunNames.GetValue(i).ToString(); // the same for element and element type

                                string modelObjVal = _FileSyncManager.getFormattedAttributeValue(runName, eAttributeSource.eFromHostApp, repairElement, FormatFor.ffGrid);
                                string fileVal = _FileSyncManager.getFormattedAttributeValue(runName, eAttributeSource.eFromFile, repairElement, FormatFor.ffGrid);

                                if (modelObjVal != fileVal)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }

            return false;
        }
    }
}
