// Stand-in for the commercial control suite of this namespace, which no registry serves: only the
// types and members that Test.aspx and its code use, written from those callers (see README.md).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class GridColumn
    {
        public string UniqueName { get; set; }

        public string HeaderText { get; set; }

        public TableItemStyle HeaderStyle { get; } = new TableItemStyle();

        public TableItemStyle ItemStyle { get; } = new TableItemStyle();

        /// <summary>False hides the column's header and cells (display: none).</summary>
        public bool Display { get; set; } = true;

        public bool Visible { get; set; } = true;

        internal virtual void InitializeCell(TableCell cell, GridEditableItem item) { }

        internal virtual void BindCell(TableCell cell, DataRow row, GridEditableItem item) { }
    }

    /// <summary>Shows its field's text, or a text box holding it when the item is in edit mode.</summary>
    public class GridBoundColumn : GridColumn
    {
        public string DataField { get; set; }

        public int MaxLength { get; set; }

        internal override void InitializeCell(TableCell cell, GridEditableItem item)
        {
            if (item.IsInEditMode)
                cell.Controls.Add(new TextBox { ID = UniqueName, MaxLength = MaxLength });
        }

        internal override void BindCell(TableCell cell, DataRow row, GridEditableItem item)
        {
            object value = row.Table.Columns.Contains(DataField) ? row[DataField] : DBNull.Value;
            string text = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (item.IsInEditMode)
            {
                ((TextBox)cell.Controls[0]).Text = text;
                item.SavedOldValues[DataField] = value;
            }
            else
                cell.Text = HttpUtility.HtmlEncode(text);
        }
    }

    public class GridTemplateColumn : GridColumn
    {
        [PersistenceMode(PersistenceMode.InnerProperty), TemplateContainer(typeof(GridItem))]
        public ITemplate ItemTemplate { get; set; }

        internal override void InitializeCell(TableCell cell, GridEditableItem item) => ItemTemplate?.InstantiateIn(cell);
    }

    /// <summary>The columns of a view; what code adds or removes after Init is kept in ViewState.</summary>
    public class GridColumnCollection : List<GridColumn>
    {
        internal GridTableView Owner;

        public new void Add(GridColumn column)
        {
            base.Add(column);
            Owner.Grid?.ColumnLog.Add(new object[] { Owner.Path, column });
        }

        public new void Remove(GridColumn column)
        {
            base.Remove(column);
            Owner.Grid?.ColumnLog.Add(new object[] { Owner.Path, column.UniqueName });
        }

        public GridColumn FindByUniqueNameSafe(string uniqueName) => Find(column => column.UniqueName == uniqueName);
    }
}
