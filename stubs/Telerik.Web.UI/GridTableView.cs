// Stand-in for the commercial control suite of this namespace, which no registry serves: only the
// types and members that Test.aspx and its code use, written from those callers (see README.md).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>
    /// One level of the grid, rendered as a table: a header row, a row per data item (followed by
    /// the row of its nested views where the level has DetailTables) and, when paged, a pager row.
    /// The views of DetailTables are templates: each expanded item gets its own views that share
    /// their columns, keys and DetailTables.
    /// </summary>
    [ParseChildren(true), PersistChildren(false)]
    public class GridTableView : Table, INamingContainer
    {
        internal RadGrid Grid;
        internal string Path;

        public GridTableView()
        {
            // The items are built anew from the data on every request.
            EnableViewState = false;
            Columns = new GridColumnCollection { Owner = this };
        }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridColumnCollection Columns { get; private set; }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public List<GridTableView> DetailTables { get; private set; } = new List<GridTableView>();

        [TypeConverter(typeof(StringArrayConverter))]
        public string[] DataKeyNames { get; set; } = new string[0];

        public bool AllowPaging { get; set; }

        public int PageSize { get; set; } = 10;

        public object DataSource { get; set; }

        public List<GridDataItem> Items { get; } = new List<GridDataItem>();

        public List<Dictionary<string, object>> DataKeyValues { get; } = new List<Dictionary<string, object>>();

        public GridColumn ExpandCollapseColumn { get; } = new GridColumn();

        public GridDataItem ParentItem { get; private set; }

        public GridColumn GetColumn(string uniqueName) =>
            Columns.FindByUniqueNameSafe(uniqueName) ?? throw new ArgumentException("No column " + uniqueName, nameof(uniqueName));

        public void Rebind()
        {
            if (ParentItem == null)
            {
                Grid.Rebind();
                return;
            }
            Grid.OnDetailTableDataBind(this);
            Bind();
        }

        internal GridTableView NestedView(GridDataItem parentItem, int index) => new GridTableView
        {
            ID = "v" + index, Grid = Grid, Path = Path, ParentItem = parentItem, Columns = Columns,
            DetailTables = DetailTables, DataKeyNames = DataKeyNames, AllowPaging = AllowPaging, PageSize = PageSize
        };

        internal void Bind()
        {
            Rows.Clear();
            Items.Clear();
            DataKeyValues.Clear();
            int cellCount = Columns.Count + (DetailTables.Count > 0 ? 1 : 0);

            GridItem header = new GridItem { ID = "h", OwnerTableView = this };
            Rows.Add(header);
            if (DetailTables.Count > 0)
                header.ExpandCell = AddCell(header, new TableHeaderCell());
            foreach (GridColumn column in Columns)
            {
                TableCell cell = AddCell(header, new TableHeaderCell { Text = column.HeaderText });
                cell.ApplyStyle(column.HeaderStyle);
                header.ColumnCells.Add(new KeyValuePair<GridColumn, TableCell>(column, cell));
            }

            // Only a DataTable is read. Any other DataSource, such as a DataView or a list, gives
            // no rows in this stub, whereas Telerik binds any IEnumerable or IListSource.
            IEnumerable<DataRow> rows = (DataSource as DataTable)?.Rows.Cast<DataRow>() ?? Enumerable.Empty<DataRow>();
            int pageCount = 1;
            if (AllowPaging)
            {
                pageCount = Math.Max(1, (rows.Count() + PageSize - 1) / PageSize);
                // This stub keeps one page index on the grid for every level and clamps it into
                // range. Telerik keeps a CurrentPageIndex on each GridTableView.
                Grid.PageIndex = Math.Max(0, Math.Min(Grid.PageIndex, pageCount - 1));
                rows = rows.Skip(Grid.PageIndex * PageSize).Take(PageSize);
            }

            foreach (DataRow row in rows)
            {
                int index = Items.Count;
                GridDataItem item = new GridDataItem
                {
                    ID = "i" + index, OwnerTableView = this, ItemIndex = index,
                    Key = (ParentItem == null ? "" : ParentItem.Key + ":") + index
                };
                item.IsInEditMode = Grid.EditIndexes.Keys.Contains(item.Key);
                DataKeyValues.Add(DataKeyNames.ToDictionary(name => name, name => row[name]));
                Rows.Add(item);
                Items.Add(item);
                if (DetailTables.Count > 0)
                {
                    Button expand = new Button { ID = "ec", CommandName = "ExpandCollapse" };
                    item.ExpandCell = AddCell(item, new TableCell());
                    item.ExpandCell.Controls.Add(expand);
                }
                foreach (GridColumn column in Columns)
                {
                    TableCell cell = AddCell(item, new TableCell());
                    cell.ApplyStyle(column.ItemStyle);
                    item.ColumnCells.Add(new KeyValuePair<GridColumn, TableCell>(column, cell));
                    column.InitializeCell(cell, item);
                }
                if (DetailTables.Count > 0)
                {
                    item.ChildItem = new GridNestedViewItem { ID = "n" + index, OwnerTableView = this, ParentItem = item };
                    Rows.Add(item.ChildItem);
                    TableCell cell = AddCell(item.ChildItem, new TableCell { ColumnSpan = cellCount });
                    for (int i = 0; i < DetailTables.Count; i++)
                    {
                        item.ChildItem.NestedTableViews.Add(DetailTables[i].NestedView(item, i));
                        cell.Controls.Add(item.ChildItem.NestedTableViews[i]);
                    }
                }
                Grid.OnItemCreated(item);
                foreach (KeyValuePair<GridColumn, TableCell> columnCell in item.ColumnCells)
                    columnCell.Key.BindCell(columnCell.Value, row, item);
                Grid.OnItemDataBound(item);
                if (item.Expanded)
                    item.ChildItem.NestedTableViews.ForEach(view => view.Rebind());
            }

            if (AllowPaging)
            {
                GridPagerItem pager = new GridPagerItem { ID = "p", OwnerTableView = this };
                Rows.Add(pager);
                TableCell cell = AddCell(pager, new TableCell { ColumnSpan = cellCount });
                cell.Controls.Add(new Button { ID = "prev", Text = "Prev", CommandName = "Page", CommandArgument = "Prev", Enabled = Grid.PageIndex > 0 });
                cell.Controls.Add(new Literal { Text = " Page " + (Grid.PageIndex + 1) + " of " + pageCount + " " });
                cell.Controls.Add(new Button { ID = "next", Text = "Next", CommandName = "Page", CommandArgument = "Next", Enabled = Grid.PageIndex < pageCount - 1 });
                cell.Controls.Add(new Label { ID = "ChangePageSizeLabel", Text = " Page size: " + PageSize });
                cell.Controls.Add(new RadComboBox { ID = "PageSizeComboBox" });
                Grid.OnItemCreated(pager);
                Grid.OnItemDataBound(pager);
            }
        }

        private static TableCell AddCell(TableRow row, TableCell cell)
        {
            row.Cells.Add(cell);
            return cell;
        }

        protected override void Render(HtmlTextWriter writer)
        {
            foreach (GridItem item in Rows.OfType<GridItem>())
            {
                if (item.ExpandCell != null)
                    item.ExpandCell.Visible = ExpandCollapseColumn.Visible;
                foreach (KeyValuePair<GridColumn, TableCell> columnCell in item.ColumnCells)
                {
                    columnCell.Value.Visible = columnCell.Key.Visible;
                    if (!columnCell.Key.Display)
                        columnCell.Value.Style[HtmlTextWriterStyle.Display] = "none";
                }
            }
            base.Render(writer);
        }
    }
}
