/*
 * Models one grid row. The row is itself the list of its GridCellItem cells and also carries
 * element-level data: id, type, status, folders, a flag image and its own check state. None of
 * these properties are linked to the cells, so the row's CheckStatus does not change when cell
 * check states change.
 */
using AdvanceSyncALDENORLib21;
using System.Collections.Generic;
using System.Windows.Media;

namespace AdvanceSyncGTCUI21
{
    // A row of the grid: the list of its cells plus the element data
    public class GridRowItem : List<GridCellItem>
    {
        // Row Data
        public int Id { get; set; }
        public string ModelColumnDisplayValue { get; set; }
        public string ChangedAttributesRunNames { get; set; }
        public int CreationTime { get; set; }
        public string Type { get; set; }
        public eElementStatus ElementStatus { get; set; }
        public string ModelFolder { get; set; }
        public string FileFolder { get; set; }
        public bool CheckStatus { get; set; }
        public ImageSource FlagImage { get; set; }

        public GridRowItem()
        { }
    }
}
