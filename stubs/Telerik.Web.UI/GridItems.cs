// Stand-in for the commercial control suite of this namespace, which no registry serves: only the
// types and members that Test.aspx and its code use, written from those callers (see README.md).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    /// <summary>A row of a view; the commands of the buttons inside it reach the grid through it.</summary>
    public class GridItem : TableRow, INamingContainer
    {
        internal string Key;
        internal TableCell ExpandCell;
        internal List<KeyValuePair<GridColumn, TableCell>> ColumnCells = new List<KeyValuePair<GridColumn, TableCell>>();

        public GridTableView OwnerTableView { get; internal set; }

        public int ItemIndex { get; internal set; }

        public bool IsInEditMode { get; internal set; }

        /// <summary>True puts the item at this index into edit mode from the next bind on.</summary>
        public bool Edit
        {
            get => IsInEditMode;
            set
            {
                if (value) OwnerTableView.Grid.EditIndexes.Keys.Add(Key);
                else OwnerTableView.Grid.EditIndexes.Keys.Remove(Key);
            }
        }

        protected override bool OnBubbleEvent(object source, EventArgs args)
        {
            if (!(args is CommandEventArgs command))
                return false;
            OwnerTableView.Grid.OnCommand(this, command);
            return true;
        }
    }

    public class GridEditableItem : GridItem
    {
        /// <summary>The cell of the column with that unique name.</summary>
        public TableCell this[string columnUniqueName] => ColumnCells.First(columnCell => columnCell.Key.UniqueName == columnUniqueName).Value;

        public object GetDataKeyValue(string keyName) => OwnerTableView.DataKeyValues[ItemIndex][keyName];

        /// <summary>The bound values of an item in edit mode, by field.</summary>
        public IDictionary SavedOldValues { get; } = new Hashtable();
    }

    public class GridDataItem : GridEditableItem
    {
        public GridNestedViewItem ChildItem { get; internal set; }

        public bool HasChildItems => ChildItem != null && ChildItem.NestedTableViews.Any(view => view.Items.Count > 0);

        /// <summary>True binds the nested views at once; the state survives postbacks.</summary>
        public bool Expanded
        {
            get => OwnerTableView.Grid.ExpandedKeys.Contains(Key);
            set
            {
                if (ChildItem == null)
                    return;
                if (value)
                {
                    OwnerTableView.Grid.ExpandedKeys.Add(Key);
                    ChildItem.NestedTableViews.ForEach(view => view.Rebind());
                }
                else
                {
                    OwnerTableView.Grid.ExpandedKeys.Remove(Key);
                    ChildItem.NestedTableViews.ForEach(view => { view.Rows.Clear(); view.Items.Clear(); });
                }
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            if (ExpandCell != null)
                ((Button)ExpandCell.Controls[0]).Text = Expanded ? "-" : "+";
            base.Render(writer);
        }
    }

    /// <summary>The row below a data item that holds its nested views; shown while it is expanded.</summary>
    public class GridNestedViewItem : GridItem
    {
        internal GridDataItem ParentItem;

        public List<GridTableView> NestedTableViews { get; } = new List<GridTableView>();

        protected override void Render(HtmlTextWriter writer)
        {
            if (ParentItem.Expanded)
                base.Render(writer);
        }
    }

    /// <summary>Prev and Next buttons (command "Page"), the page-size label and combo box.</summary>
    public class GridPagerItem : GridItem { }
}
