/*
 * Shows the section descriptors an import could not match as grid rows and lets the user pair each
 * with a family and type, saving confirmed pairs as mappings. On load the grid gets three
 * read-only text columns and two combo columns, then one row per descriptor, matched to the
 * descriptor by position. Combo edits are committed at once, and a change in the family column
 * rebuilds that row's type list, guarded by a flag so the handler does not re-enter itself.
 * Loading a family file adds mapping entries, refreshes the existing rows in place and pre-fills
 * rows that share a section name. OK writes mappings only for rows whose family and type both
 * exist in the active document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AdvanceSteelLink.IndexingService;
using Autodesk.AdvanceSteelLink.Mapping;
using Autodesk.Revit.DB;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.AdvanceSteelLink.Application.Utils;
using Autodesk.AdvanceSteelLink.Application.Objects;
using System.Drawing;

namespace Autodesk.AdvanceSteelLink.Application
{
    /// <summary>
    /// Rows are read back by index into the descriptor array, so row count and order must keep
    /// matching the array for OK and the cell handlers to address the right descriptor.
    /// </summary>
    public class ImportMappingDlg : System.Windows.Forms.Form
    {
        /// <summary>
        /// Column positions in the grid; 0 to 2 come from setting ColumnCount to 3 and 3 to 4 from
        /// the two combo columns added afterwards, so these values depend on that order.
        /// </summary>
        private const Int32 TYPE_COL_INDEX = 0;
        private const Int32 SECTION_COL_INDEX = 1;
        /// <summary>
        /// Holds the section standard, not a family class, as PopulateDataGridView and
        /// Ok_Button_Click both read it.
        /// </summary>
        private const Int32 CLASS_COL_INDEX = 2;
        private const Int32 FAMILY_COL_INDEX = 3;
        private const Int32 SYMBOL_COL_INDEX = 4;

        /// <summary>
        /// One entry per grid row; its ObjectType drives which families and types each row may
        /// offer.
        /// </summary>
        private FamilyDescriptorArray _unknownDescriptors;
        private UIApplication _app;
        /// <summary>
        /// Set while OnCellValueChanged is writing to other cells, so the CellValueChanged events
        /// those writes raise are ignored instead of cascading back into the handler.
        /// </summary>
        private Boolean _noCellChangedNotify;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button buttonLoadFamily;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.DataGridView _dataGridView;

        /// <summary>
        /// Localised texts set here replace the designer's literal texts, because
        /// InitializeComponent runs first.
        /// </summary>
        public ImportMappingDlg(FamilyDescriptorArray unknownDescriptors, UIApplication app)
        {
            InitializeComponent();

            _app = app;

            _noCellChangedNotify = false;
            _unknownDescriptors = unknownDescriptors;


            this.Text = ResourceManager.GetString("R155");
            buttonOK.Text = ResourceManager.GetString("R131");
            buttonCancel.Text = ResourceManager.GetString("R130");
            buttonLoadFamily.Text = ResourceManager.GetString("R156");
            Icon = ResourceManager.GetObject<Icon>("AsAcExtRvt");

        }

        /// <summary>
        /// Wraps a raw window handle in a NativeWindow so the dialog can be shown modally with that
        /// window as its owner; this hides the base ShowDialog rather than overriding it.
        /// </summary>
        public new DialogResult ShowDialog(IntPtr handle)
        {
            NativeWindow nw = new NativeWindow();
            nw.AssignHandle(handle);
            try
            {
                return base.ShowDialog(nw);
            }
            finally
            {
                nw.ReleaseHandle();
            }
        }

        /// <summary>
        /// Column setup must run before population, because PopulateDataGridView casts cells 3 and
        /// 4 to combo cells.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            SetUpDataGridView();
            PopulateDataGridView(true);
        }

        private void SetUpDataGridView()
        {
            Controls.Add(_dataGridView);


            // Creates the three plain text columns; the two combo columns appended below become
            // indexes 3 and 4.
            _dataGridView.ColumnCount = 3;
            _dataGridView.EditMode = DataGridViewEditMode.EditOnEnter;

            _dataGridView.Name = "m_dataGridView";

            _dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.DisplayedCellsExceptHeaders;
            _dataGridView.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Raised;
            _dataGridView.CellBorderStyle = DataGridViewCellBorderStyle.Single;
            _dataGridView.GridColor = SystemColors.ActiveBorder;
            _dataGridView.RowHeadersVisible = false;


            // CurrentCellDirtyStateChanged commits edits immediately, which is what makes
            // CellValueChanged fire as soon as a combo item is picked.
            _dataGridView.CellValueChanged += new DataGridViewCellEventHandler(this.OnCellValueChanged);
            _dataGridView.CurrentCellDirtyStateChanged += new EventHandler(this.CurrentCellDirtyStateChanged);
            _dataGridView.CellClick += new DataGridViewCellEventHandler(OnCellClick);

            _dataGridView.Columns[TYPE_COL_INDEX].Name = ResourceManager.GetString("R157");
            _dataGridView.Columns[TYPE_COL_INDEX].ReadOnly = true;
            _dataGridView.Columns[TYPE_COL_INDEX].HeaderCell.SortGlyphDirection = SortOrder.None;
            _dataGridView.Columns[TYPE_COL_INDEX].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _dataGridView.Columns[TYPE_COL_INDEX].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _dataGridView.Columns[TYPE_COL_INDEX].SortMode = DataGridViewColumnSortMode.NotSortable;

            _dataGridView.Columns[SECTION_COL_INDEX].Name = ResourceManager.GetString("R158");
            _dataGridView.Columns[SECTION_COL_INDEX].ReadOnly = true;
            _dataGridView.Columns[SECTION_COL_INDEX].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _dataGridView.Columns[SECTION_COL_INDEX].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _dataGridView.Columns[SECTION_COL_INDEX].SortMode = DataGridViewColumnSortMode.NotSortable;

            _dataGridView.Columns[CLASS_COL_INDEX].Name = ResourceManager.GetString("R159");
            _dataGridView.Columns[CLASS_COL_INDEX].ReadOnly = true;
            _dataGridView.Columns[CLASS_COL_INDEX].HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _dataGridView.Columns[CLASS_COL_INDEX].DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
            _dataGridView.Columns[CLASS_COL_INDEX].SortMode = DataGridViewColumnSortMode.NotSortable;

            // DisplayStyle Nothing hides the drop-down button until the cell is edited; with
            // EditOnEnter the list opens on entering the cell.
            DataGridViewComboBoxColumn comboBoxClass = new DataGridViewComboBoxColumn();
            comboBoxClass.Name = ResourceManager.GetString("R160");
            comboBoxClass.AutoComplete = true;
            comboBoxClass.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
            comboBoxClass.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            comboBoxClass.SortMode = DataGridViewColumnSortMode.NotSortable;
            comboBoxClass.Width = 150;
            comboBoxClass.ValueType = typeof(System.String);
            _dataGridView.Columns.Add(comboBoxClass);

            DataGridViewComboBoxColumn comboBoxSymbol = new DataGridViewComboBoxColumn();
            comboBoxSymbol.Name = ResourceManager.GetString("R161");
            comboBoxSymbol.AutoComplete = true;
            comboBoxSymbol.DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing;
            comboBoxSymbol.HeaderCell.Style.Alignment = DataGridViewContentAlignment.MiddleCenter;
            comboBoxSymbol.SortMode = DataGridViewColumnSortMode.NotSortable;
            comboBoxSymbol.Width = 150;
            comboBoxSymbol.ValueType = typeof(System.String);
            _dataGridView.Columns.Add(comboBoxSymbol);

            _dataGridView.MultiSelect = false;
        }

        /// <summary>
        /// With bInitialize true the rows are rebuilt from scratch; with false the existing rows
        /// are reused by index and only their texts, lists and selections are refreshed, which is
        /// how LoadFamily_Button_Click picks up newly mapped families.
        /// </summary>
        private void PopulateDataGridView(Boolean bInitialize)
        {
            DataGridViewRowCollection rows = _dataGridView.Rows;

            if (bInitialize)
            {
                rows.Clear();
            }

            for (Int32 i = 0; i < _unknownDescriptors.Count; i++)
            {
                String sectionStd = _unknownDescriptors[i].SectionStandard;
                String sectionName = _unknownDescriptors[i].SectionName;
                if (bInitialize)
                    rows.Add(1);

                // With bInitialize false this relies on the grid already holding one row per
                // descriptor.
                DataGridViewRow pRow = rows[i];

                pRow.Cells[TYPE_COL_INDEX].Value = _unknownDescriptors[i].ObjectType.SyncObjectType2String();
                pRow.Cells[CLASS_COL_INDEX].Value = sectionStd;
                pRow.Cells[SECTION_COL_INDEX].Value = sectionName;


                List<String> asFamilies, asSymbols;
                // Lists of all families and all types known for this object type; both combos
                // start with these full lists.
                FamilyMappingUtils.Instance.GetFamiliesAndSymbols(_unknownDescriptors[i].ObjectType, out asFamilies, out asSymbols);
                
                DataGridViewComboBoxCell cellClassCombo = (DataGridViewComboBoxCell)pRow.Cells[FAMILY_COL_INDEX];
                DataGridViewComboBoxCell cellSizeCombo = (DataGridViewComboBoxCell)pRow.Cells[SYMBOL_COL_INDEX];

                cellClassCombo.DataSource = asFamilies;

                cellSizeCombo.DataSource = asSymbols;

                // A family name known for the section name, paired with an empty type cell, means
                // the section can be preselected directly. For example, if section "HEA200" maps
                // to family F, the family cell gets F and the type cell gets "HEA200", provided
                // each value is in its list.
                var actualClassName = FamilyMappingUtils.Instance.GetFamilyName(_unknownDescriptors[i].ObjectType, sectionName);
                var actualSymbolNames = (String)cellSizeCombo.Value;
                if (!String.IsNullOrEmpty(actualClassName) && String.IsNullOrEmpty(actualSymbolNames))
                {
                    SetValueInComboBoxCell(cellClassCombo, actualClassName);
                    SetValueInComboBoxCell(cellSizeCombo, sectionName);
                }
                else
                {
                    //if something was selected in family, then symbols should contain a selection
                    var currentFamily = (String)cellClassCombo.Value;
                    // Otherwise the type list narrows to the types of whichever family the row
                    // already shows; when that family has no defined types, the full list from
                    // above stays.
                    var definedSymbols = FamilyMappingUtils.Instance.GetSymbols(_unknownDescriptors[i].ObjectType, currentFamily);
                    if (definedSymbols.Count > 0)
                    {
                        // Cleared before the list is swapped so the cell does not keep a value
                        // that belongs only to the old list.
                        cellSizeCombo.Value = "";
                        cellSizeCombo.DataSource = definedSymbols;
                        // Keeps the previous type choice when the narrowed list still offers it,
                        // otherwise falls back to the first type.
                        if (definedSymbols.Contains(actualSymbolNames))
                        {
                            SetValueInComboBoxCell(cellSizeCombo, actualSymbolNames);
                        }
                        else
                        {
                            SetValueInComboBoxCell(cellSizeCombo, definedSymbols.FirstOrDefault());

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rows with an empty section name, family or type, or whose family and type pair is not
        /// found in the active document, are skipped without notice; the rest get mappings in both
        /// directions plus an entry with the element id.
        /// </summary>
        private void Ok_Button_Click(object sender, EventArgs e)
        {
            Document doc = _app.getActiveDocument();

            for (Int32 i = 0; i < _unknownDescriptors.Count; i++)
            {
                String syncSectionStd = (String)_dataGridView[CLASS_COL_INDEX, i].Value;
                String syncSectionName = (String)_dataGridView[SECTION_COL_INDEX, i].Value;

                String revitSectionClass = (String)_dataGridView[FAMILY_COL_INDEX, i].Value;
                String revitSectionSize = (String)_dataGridView[SYMBOL_COL_INDEX, i].Value;

                // Looks up the element by both the family name and the type name, since the same
                // type name can occur in several families.
                FamilySymbol familySymbol = new FilteredElementCollector(doc).
                        OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().
                        Where(x => x.Family.Name.Equals(revitSectionClass)
                            && x.Name.Equals(revitSectionSize)).FirstOrDefault();

                if (!String.IsNullOrEmpty(syncSectionName) &&
                    !String.IsNullOrEmpty(revitSectionClass) &&
                    !String.IsNullOrEmpty(revitSectionSize) &&
                    familySymbol != null)
                {
                    // Registers the section-to-family direction; the next call registers the
                    // reverse with its arguments swapped.
                    MappingUtils.AddAppMapping(syncSectionStd, syncSectionName,
                                               revitSectionClass, revitSectionSize,
                                               _unknownDescriptors[i].ObjectType);
                    MappingUtils.AddALDENORMapping(revitSectionClass, revitSectionSize,
                                               syncSectionStd, syncSectionName,
                                               _unknownDescriptors[i].ObjectType);

                    MappingElement mappingElement = new MappingElement(
                        _unknownDescriptors[i].ObjectType,
                        syncSectionStd, syncSectionName,
                        revitSectionClass, revitSectionSize,
                        familySymbol.Id);

                    FamilyMappingUtils.Instance.AddType(mappingElement);
                }
            }
            // The button's DialogResult is OK, so the caller sees OK once the form closes.
            Close();
        }

        /// <summary>
        /// Only the family and type columns react; edits elsewhere, including in read-only columns,
        /// fall through the switch.
        /// </summary>
        private void OnCellValueChanged(System.Object sender,
                         DataGridViewCellEventArgs e)

        {
            if (_noCellChangedNotify)
                return;

            // Raised before the fill methods write to sibling cells, since each of those writes
            // raises this event again.
            _noCellChangedNotify = true;

            switch (e.ColumnIndex)
            {
                case FAMILY_COL_INDEX:
                    FillDataGridCellSymbols(e);
                    break;
                case SYMBOL_COL_INDEX:
                    FillDataGridCellFamilies(e);
                    break;
            }

            _noCellChangedNotify = false;
        }

        /// <summary>
        /// When the chosen type is a known mapping for this row's family, the family cell is set
        /// again to its own current value, and only if that value is in its list.
        /// </summary>
        private void FillDataGridCellFamilies(DataGridViewCellEventArgs e)
        {

            String cellSection = (String)_dataGridView[FAMILY_COL_INDEX, e.RowIndex].Value;
            String cellSize = (String)_dataGridView[SYMBOL_COL_INDEX, e.RowIndex].Value;
            if (FamilyMappingUtils.Instance.IsSymbolMapped(_unknownDescriptors[e.RowIndex], cellSize, cellSection))
            {
                DataGridViewComboBoxCell cellSectionCombo = (DataGridViewComboBoxCell)_dataGridView[FAMILY_COL_INDEX, e.RowIndex];
                if (cellSectionCombo != null)
                {
                    SetValueInComboBoxCell(cellSectionCombo, cellSection);
                }
            }
        }
        /// <summary>
        /// Takes the newly chosen family from the edited cell and replaces the row's type list with
        /// that family's types, selecting the first. For example, choosing a family with types A
        /// and B gives the type cell the list A, B and the value A. A family with no types leaves
        /// the type cell untouched.
        /// </summary>
        private void FillDataGridCellSymbols(DataGridViewCellEventArgs e)
        {
            //set the sizes data table
            String typeOfSize = (String)_dataGridView[e.ColumnIndex, e.RowIndex].Value;

            IReadOnlyList<String> symbols = FamilyMappingUtils.Instance.GetSymbols(_unknownDescriptors[e.RowIndex].ObjectType, typeOfSize);
            if (symbols.Count > 0)
            {
                DataGridViewComboBoxCell cellSizeCombo = (DataGridViewComboBoxCell)_dataGridView[SYMBOL_COL_INDEX, e.RowIndex];
                if (cellSizeCombo != null)
                {
                    cellSizeCombo.Value = "";
                    cellSizeCombo.DataSource = symbols;

                    SetValueInComboBoxCell(cellSizeCombo, symbols.FirstOrDefault());
                }
            }
        }


        /// <summary>
        /// Without an application there is no document to load into, so the button does nothing.
        /// </summary>
        void LoadFamily_Button_Click(System.Object sender, System.EventArgs e)
        {
            if (_app == null)
            {
                return;
            }
            OpenFileDialog openFileDialog = GetOpenFileDialog();
            if (openFileDialog.ShowDialog() != DialogResult.OK)
                return;

            String fileName = openFileDialog.FileName;
            // Remembered so GetOpenFileDialog opens in the same folder next time.
            Settings.LastLoadedFamilyPath = Path.GetDirectoryName(fileName);

            var doc = _app.getActiveDocument();
            var indexingService = new Service(RevitLinkUtils.GetOrCreateUserApplicationPath());
            // Starts empty so a cancelled type selection leaves nothing to pre-fill further down.
            IReadOnlyList<String> symbolsToMap = new List<String>();

            var symbolNames = new List<String>(FamilyMappingUtils.Instance.GetSymbolNamesFromFile(fileName));
            // When no type names can be read from the file, the whole family is loaded into the
            // document and names are taken from the FamilySymbol elements it returns; null or
            // invalid ids and non-symbol elements are skipped.
            if (symbolNames.Count == 0)
            {
                var tempFamilyName = Path.GetFileNameWithoutExtension(fileName);
                var ids = RevitFamily.LoadEntireFamily(doc, fileName, tempFamilyName, BuiltInCategory.INVALID);
                foreach (var id in ids)
                {
                    if (id != null && id != ElementId.InvalidElementId)
                    {
                        var elem = doc.GetElement(id);
                        if (elem != null && elem is FamilySymbol)
                        {
                            FamilySymbol symbol = (FamilySymbol)elem;
                            symbolNames.Add(symbol.Name);
                        }
                    }
                }
            }
            // The selection dialog receives the file's type names and every unknown section name,
            // one per descriptor.
            SelectTypes selectSymbolsForm = new SelectTypes(fileName,
                symbolNames,
                _unknownDescriptors.Select(x => x.SectionName).ToList());

            if (selectSymbolsForm.ShowDialog(Handle) == DialogResult.OK)
            {

                symbolsToMap = selectSymbolsForm.SelectedSymbols;
                for (Int32 i = 0; i < symbolsToMap.Count; i++)
                {
                    String symbolName = symbolsToMap[i];

                    var loadedSymbol = FamilyMappingUtils.Instance.LoadFamilySymbol(doc, fileName, symbolName);
                    if (loadedSymbol != null)
                    {
                        // Entries added from a loaded file carry MissingKey for section standard
                        // and name, because no section has been matched yet; only the object type
                        // derived from the symbol, the family, the type and the element id are
                        // known.
                        MappingElement mappingElement = new MappingElement(loadedSymbol.GetSyncObjectTypeFromSymbol(), FamilyMappingUtils.MissingKey, FamilyMappingUtils.MissingKey, loadedSymbol.Family.Name, symbolName,
               loadedSymbol
                           .Id);

                        FamilyMappingUtils.Instance.AddType(mappingElement);
                        // Runs for every loaded type, so the same file is indexed once per
                        // selected type.
                        indexingService.IndexFile(fileName);
                    }
                }
            }
            selectSymbolsForm.Dispose();

            // Refreshes lists in place without clearing rows, so newly loaded families and types
            // become selectable while existing selections are re-evaluated.
            PopulateDataGridView(false);
            if (symbolsToMap.Count > 0)
            {
                // Only the first selected type is used for pre-filling.
                String sSelectedSymbolName = symbolsToMap.FirstOrDefault();

                DataGridViewSelectedCellCollection cellsSelect = _dataGridView.SelectedCells;

                // For each selected cell, every row with the same section name whose type cell is
                // still empty gets the family of the first loaded type and that type, each only if
                // present in the row's lists.
                for (Int32 i = 0; i < cellsSelect.Count; i++)
                {
                    DataGridViewCell cell = cellsSelect[i];
                    String cellSection = (String)_dataGridView[SECTION_COL_INDEX, cell.RowIndex].Value;
                    Mapping.SyncObjectType type = _unknownDescriptors[cell.RowIndex].ObjectType;

                    var sSelectedFamilyName = FamilyMappingUtils.Instance.GetFamilyName(type, sSelectedSymbolName);

                    if (!String.IsNullOrEmpty(sSelectedFamilyName))
                    {
                        for (Int32 j = 0; j < _dataGridView.RowCount; j++)
                        {
                            // Compares section names exactly; the is-checks confirm both cells are
                            // combo cells before they are cast.
                            if (((String)_dataGridView[SECTION_COL_INDEX, j].Value).CompareTo(cellSection) == 0 &&
                                _dataGridView[FAMILY_COL_INDEX, j] is DataGridViewComboBoxCell &&
                                _dataGridView[SYMBOL_COL_INDEX, j] is DataGridViewComboBoxCell)
                            {
                                DataGridViewComboBoxCell comboClassCell = (DataGridViewComboBoxCell)_dataGridView[FAMILY_COL_INDEX, j];
                                DataGridViewComboBoxCell comboSizeCell = (DataGridViewComboBoxCell)_dataGridView[SYMBOL_COL_INDEX, j];
                                // Rows that already have a type are left as the user set them.
                                if (comboSizeCell.Value == null)
                                {
                                    if (comboClassCell.DataSource is List<String>)
                                    {
                                        if (((List<String>)comboClassCell.DataSource).Any(x => (x.CompareTo(sSelectedFamilyName) == 0)))
                                        {
                                            SetValueInComboBoxCell(comboClassCell, sSelectedFamilyName);
                                        }
                                    }
                                    if (comboSizeCell.DataSource is List<String>)
                                    {
                                        if (((List<String>)comboSizeCell.DataSource).Any(x => (x.CompareTo(sSelectedSymbolName) == 0)))
                                        {
                                            SetValueInComboBoxCell(comboSizeCell, sSelectedSymbolName);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Filter index 1 selects the first filter pattern from the localised filter string; the
        /// starting folder is only set when a previous folder was stored.
        /// </summary>
        private OpenFileDialog GetOpenFileDialog()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = ResourceManager.GetString("R162");
            openFileDialog.Title = ResourceManager.GetString("R163");
            openFileDialog.FilterIndex = 1;

            var initialDir = Settings.LastLoadedFamilyPath;
            if (!string.IsNullOrEmpty(initialDir))
            {
                openFileDialog.InitialDirectory = initialDir;
            }
            return openFileDialog;
        }
        /// <summary>
        /// Clicking an empty family or type cell fills it with the first list entry, so a row is
        /// never left blank after being touched; a row index of -1 is a header click and is
        /// ignored.
        /// </summary>
        private void OnCellClick(System.Object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == FAMILY_COL_INDEX || e.ColumnIndex == SYMBOL_COL_INDEX)
            {
                if (e.RowIndex >= 0)
                {
                    if (!(_dataGridView[e.ColumnIndex, e.RowIndex] is DataGridViewComboBoxCell))
                    {
                        return;
                    }

                    DataGridViewComboBoxCell cell = (DataGridViewComboBoxCell)_dataGridView[e.ColumnIndex, e.RowIndex];
                    if (cell.Value == null)
                    {
                        // Assumes the data source is a List<String>; PopulateDataGridView assigns
                        // these lists.
                        List<String> ds = (List<String>)cell.DataSource;
                        if (ds.Count > 0)
                        {
                            SetValueInComboBoxCell(cell, ds[0]);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Commits the pending combo edit straight away, so CellValueChanged runs on each selection
        /// instead of only when the cell loses focus.
        /// </summary>
        private void CurrentCellDirtyStateChanged(System.Object sender, System.EventArgs e)
        {
            if (_dataGridView.IsCurrentCellDirty)
            {
                _dataGridView.CommitEdit(DataGridViewDataErrorContexts.Commit);
            }
        }

        /// <summary>
        /// Returns false when the data source is missing, is not a List&lt;String&gt;, or does not
        /// contain the item by exact ordinal-culture comparison; a null item never matches, because
        /// comparing a non-null string with null gives a nonzero result.
        /// </summary>
        private Boolean SetValueInComboBoxCell(DataGridViewComboBoxCell cellCombo, String itemName)
        {
            if (!(cellCombo.DataSource is List<String>) || cellCombo.DataSource == null)
            {
                return false;
            }
            if (!((List<String>)cellCombo.DataSource).Any(x => { return x.CompareTo(itemName) == 0; }))
            {
                return false;
            }
            // An exception from setting the value is swallowed, and true is still returned, since
            // the item was found in the list.
            try
            {
                cellCombo.Value = itemName;
            }
            catch (Exception)
            {
                /* Ignore */
            }
            return true;
        }
        private void HelpButton_Click(object sender, EventArgs e)
        {
            RevitLinkUtils.ShowHelp(this);
        }

        /// <summary>
        /// Releases designer components before the base form disposes the controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the grid is anchored on all sides so it grows with the form, and the
        /// buttons stay pinned to the bottom edge; Cancel closes the dialog through its
        /// DialogResult without touching the mappings.
        /// </summary>
        private void InitializeComponent()
        {
            buttonLoadFamily = new System.Windows.Forms.Button();
            buttonCancel = new System.Windows.Forms.Button();
            buttonOK = new System.Windows.Forms.Button();
            _dataGridView = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)_dataGridView).BeginInit();
            this.SuspendLayout();
            // 
            // buttonLoadFamily
            // 
            buttonLoadFamily.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            buttonLoadFamily.Location = new System.Drawing.Point(13, 233);
            buttonLoadFamily.Name = "buttonLoadFamily";
            buttonLoadFamily.Size = new System.Drawing.Size(107, 28);
            buttonLoadFamily.TabIndex = 7;
            buttonLoadFamily.Text = "Load Family ...";
            buttonLoadFamily.UseVisualStyleBackColor = true;
            buttonLoadFamily.Click += new EventHandler(LoadFamily_Button_Click);
            // 
            // buttonCancel
            // 
            buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonCancel.DialogResult = DialogResult.Cancel;
            buttonCancel.Location = new System.Drawing.Point(519, 235);
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Size = new System.Drawing.Size(85, 24);
            buttonCancel.TabIndex = 6;
            buttonCancel.Text = "Cancel";
            buttonCancel.UseVisualStyleBackColor = true;
            // 
            // buttonOK
            // 
            buttonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonOK.DialogResult = DialogResult.OK;
            buttonOK.Location = new System.Drawing.Point(428, 235);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(85, 24);
            buttonOK.TabIndex = 5;
            buttonOK.Text = "Ok";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += new EventHandler(Ok_Button_Click);
            // 
            // _dataGridView
            // 
            _dataGridView.AllowUserToAddRows = false;
            _dataGridView.AllowUserToDeleteRows = false;
            _dataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            _dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.DisplayedCells;
            _dataGridView.BackgroundColor = SystemColors.Control;
            _dataGridView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            _dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            _dataGridView.Location = new System.Drawing.Point(9, 10);
            _dataGridView.MinimumSize = new System.Drawing.Size(590, 190);
            _dataGridView.Name = "m_dataGridView";
            _dataGridView.Size = new System.Drawing.Size(600, 200);
            _dataGridView.TabIndex = 4;
            // 
            // ImportMappingDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(616, 273);
            this.Controls.Add(buttonLoadFamily);
            this.Controls.Add(buttonCancel);
            this.Controls.Add(buttonOK);
            this.Controls.Add(_dataGridView);
            MaximizeBox = false;
            MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(630, 300);
            this.Name = "ImportMappingDlg";
            SizeGripStyle = SizeGripStyle.Hide;
            this.Text = "Unknown types";
            Load += new EventHandler(Form1_Load);
            ((System.ComponentModel.ISupportInitialize)_dataGridView).EndInit();
            this.ResumeLayout(false);
        }
    }
}
