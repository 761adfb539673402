using System;
using System.Data;

namespace WebApplication1
{
    /// <summary>
    /// Shared part of the hand-written typed tables: the columns, given as name and type pairs,
    /// and the typed rows that Select, LINQ, Copy, Clone and CopyToDataTable hand out.
    /// </summary>
    public abstract class TypedTable<TRow> : TypedTableBase<TRow> where TRow : DataRow
    {
        protected TypedTable(string tableName, params object[] columns)
        {
            TableName = tableName;
            for (int i = 0; i < columns.Length; i += 2)
                Columns.Add((string)columns[i], (Type)columns[i + 1]);
        }

        public TRow this[int index] => (TRow)Rows[index];

        protected override Type GetRowType() => typeof(TRow);

        protected override DataTable CreateInstance() => (DataTable)Activator.CreateInstance(GetType());
    }
}
