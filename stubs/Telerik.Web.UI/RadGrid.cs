// Stand-in for the commercial control suite of this namespace, which no registry serves: only the
// types and members that Test.aspx and its code use, written from those callers (see README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public delegate void GridNeedDataSourceEventHandler(object sender, GridNeedDataSourceEventArgs e);
    public delegate void GridDetailTableDataBindEventHandler(object sender, GridDetailTableDataBindEventArgs e);
    public delegate void GridItemEventHandler(object sender, GridItemEventArgs e);
    public delegate void GridCommandEventHandler(object sender, GridCommandEventArgs e);

    /// <summary>
    /// A hierarchical grid that renders plain HTML tables. Every command is a submit button; the
    /// edit and expand state, the page and the columns that code added or removed are kept in
    /// ViewState, and a postback rebuilds the items in Load, so posted values reach them.
    /// </summary>
    [ParseChildren(true), PersistChildren(false)]
    public class RadGrid : WebControl, INamingContainer
    {
        internal HashSet<string> ExpandedKeys = new HashSet<string>();
        internal int PageIndex;
        // Columns added (path, column) or removed (path, unique name) by code after the markup's.
        internal List<object[]> ColumnLog = new List<object[]>();

        public RadGrid() : base(HtmlTextWriterTag.Div) { }

        [PersistenceMode(PersistenceMode.InnerProperty)]
        public GridTableView MasterTableView { get; } = new GridTableView { ID = "mv" };

        public object DataSource { get; set; }

        public GridIndexCollection EditIndexes { get; } = new GridIndexCollection();

        public List<GridDataItem> Items => MasterTableView.Items;

        public event GridNeedDataSourceEventHandler NeedDataSource;
        public event GridDetailTableDataBindEventHandler DetailTableDataBind;
        public event GridItemEventHandler ItemCreated;
        public event GridItemEventHandler ItemDataBound;
        public event GridCommandEventHandler ItemCommand;
        public event EventHandler DataBound;

        public override void DataBind() => Rebind();

        public void Rebind()
        {
            NeedDataSource?.Invoke(this, new GridNeedDataSourceEventArgs());
            MasterTableView.DataSource = DataSource;
            MasterTableView.Bind();
            DataBound?.Invoke(this, EventArgs.Empty);
        }

        internal void OnDetailTableDataBind(GridTableView view) =>
            DetailTableDataBind?.Invoke(this, new GridDetailTableDataBindEventArgs(view));

        internal void OnItemCreated(GridItem item) => ItemCreated?.Invoke(this, new GridItemEventArgs(item));

        internal void OnItemDataBound(GridItem item) => ItemDataBound?.Invoke(this, new GridItemEventArgs(item));

        internal void OnCommand(GridItem item, CommandEventArgs e)
        {
            ItemCommand?.Invoke(this, new GridCommandEventArgs(item, e));
            if (e.CommandName == "ExpandCollapse")
            {
                GridDataItem dataItem = (GridDataItem)item;
                dataItem.Expanded = !dataItem.Expanded;
            }
            else if (e.CommandName == "Page")
            {
                // The stub only moves the index and rebinds. Telerik also raises PageIndexChanged,
                // which can cancel the change; that event does not exist here.
                PageIndex += (string)e.CommandArgument == "Next" ? 1 : -1;
                Rebind();
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            Attach(MasterTableView, "");
            Controls.Add(MasterTableView);
        }

        private void Attach(GridTableView view, string path)
        {
            view.Grid = this;
            view.Path = path;
            for (int i = 0; i < view.DetailTables.Count; i++)
                Attach(view.DetailTables[i], path + i);
        }

        private GridTableView ViewAt(string path) =>
            path.Aggregate(MasterTableView, (view, index) => view.DetailTables[index - '0']);

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (Page.IsPostBack)
                Rebind();
        }

        protected override object SaveViewState() => new object[]
        {
            base.SaveViewState(), EditIndexes.Keys.ToArray(), ExpandedKeys.ToArray(), PageIndex,
            ColumnLog.Select(entry => entry[1] is GridBoundColumn column
                ? new object[] { entry[0], column.UniqueName, column.HeaderText, column.DataField, column.MaxLength,
                    (int)column.HeaderStyle.HorizontalAlign, (int)column.ItemStyle.HorizontalAlign, column.HeaderStyle.Width.ToString() }
                : entry).ToArray()
        };

        protected override void LoadViewState(object savedState)
        {
            object[] state = (object[])savedState;
            base.LoadViewState(state[0]);
            EditIndexes.Keys = new HashSet<string>((string[])state[1]);
            ExpandedKeys = new HashSet<string>((string[])state[2]);
            PageIndex = (int)state[3];
            foreach (object[] entry in (object[])state[4])
            {
                GridColumnCollection columns = ViewAt((string)entry[0]).Columns;
                if (entry.Length == 2)
                {
                    columns.Remove(columns.FindByUniqueNameSafe((string)entry[1]));
                    continue;
                }
                GridBoundColumn column = new GridBoundColumn
                {
                    UniqueName = (string)entry[1], HeaderText = (string)entry[2], DataField = (string)entry[3], MaxLength = (int)entry[4]
                };
                column.HeaderStyle.HorizontalAlign = (HorizontalAlign)entry[5];
                column.ItemStyle.HorizontalAlign = (HorizontalAlign)entry[6];
                column.HeaderStyle.Width = Unit.Parse((string)entry[7]);
                columns.Add(column);
            }
        }
    }

    /// <summary>Hierarchical item indexes: "k" for master item k, "k:j" for its child j, and so on.</summary>
    public class GridIndexCollection
    {
        internal HashSet<string> Keys = new HashSet<string>();

        public void Add(int[] indexes) => Keys.Add(string.Join(":", indexes));
    }

    public class GridNeedDataSourceEventArgs : EventArgs
    {
        /// <summary>
        /// Always false in this stub. In Telerik it is true when NeedDataSource is raised by the
        /// rebind of a detail table.
        /// </summary>
        public bool IsFromDetailTable => false;
    }

    public class GridDetailTableDataBindEventArgs : EventArgs
    {
        internal GridDetailTableDataBindEventArgs(GridTableView view) { DetailTableView = view; }

        public GridTableView DetailTableView { get; }
    }

    public class GridItemEventArgs : EventArgs
    {
        internal GridItemEventArgs(GridItem item) { Item = item; }

        public GridItem Item { get; }
    }

    public class GridCommandEventArgs : CommandEventArgs
    {
        internal GridCommandEventArgs(GridItem item, CommandEventArgs e) : base(e) { Item = item; }

        public GridItem Item { get; }
    }
}
