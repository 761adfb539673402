/*
 * Holds the material hierarchy as one flat table: each row names its parent by code and carries
 * the contract's volumes, price, state and remark for its node. Callers add one Percentage and one
 * Amount column per condition type before filling the table, as the tests do. The typed row
 * exposes only the key, tree and volume columns; everything else is read through the indexer.
 */
using System;
using System.Data;

namespace WebApplication1
{
    /// <summary>
    /// Typed DataSet of the material hierarchy: nodes on the upper levels, materials at the
    /// bottom, with the contract's values. The "&lt;Code&gt;_Percentage" and "&lt;Code&gt;_Amount"
    /// columns of the condition types are added at run time.
    /// </summary>
    public class MaterialHierarchyDataSet : DataSet
    {
        public MaterialHierarchyDataTable MaterialHierarchy { get; } = new MaterialHierarchyDataTable();

        public MaterialHierarchyDataSet()
        {
            DataSetName = "MaterialHierarchyDataSet";
            Tables.Add(MaterialHierarchy);
        }

        public class MaterialHierarchyDataTable : TypedTable<MaterialHierarchyRow>
        {
            public MaterialHierarchyDataTable() : base("MaterialHierarchy",
                "MaterialHierarchyNodeID", typeof(int), "MaterialHierarchyNodeCode", typeof(string),
                "ParentMaterialHierarchyNodeCode", typeof(string), "HierarchyLevel", typeof(int),
                "HierarchyTypeDescription", typeof(string), "NodeText", typeof(string), "Code", typeof(string),
                "SalesStatus", typeof(string), "Material_MARA_ID", typeof(int), "Mrdr_MATNR", typeof(string),
                "MaterialText", typeof(string), "LaunchDate", typeof(DateTime), "DelistDate", typeof(DateTime),
                "VolumeTarget", typeof(decimal), "VolumeRequested", typeof(decimal), "NetPrice", typeof(decimal),
                "NetPriceBelowLimit", typeof(bool), "ContractPositionState", typeof(int), "Remark", typeof(string),
                "RequestPositionID", typeof(int))
            {
                // The page reads both on every row.
                Columns["NetPriceBelowLimit"].DefaultValue = false;
                // DefaultValue fills rows added without a value for these columns, so they are
                // never DBNull unless set so explicitly.
                Columns["ContractPositionState"].DefaultValue = 0;
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new MaterialHierarchyRow(builder);
        }

        public class MaterialHierarchyRow : DataRow
        {
            internal MaterialHierarchyRow(DataRowBuilder builder) : base(builder) { }
            public int MaterialHierarchyNodeID => (int)this["MaterialHierarchyNodeID"];
            public string MaterialHierarchyNodeCode => this["MaterialHierarchyNodeCode"] as string;
            /// <summary>
            /// Null on level-1 rows: the tests give those no parent code, and "as string" maps the
            /// DBNull to null.
            /// </summary>
            public string ParentMaterialHierarchyNodeCode => this["ParentMaterialHierarchyNodeCode"] as string;
            public int HierarchyLevel => (int)this["HierarchyLevel"];
            public string HierarchyTypeDescription => this["HierarchyTypeDescription"] as string;
            /// <summary>
            /// Unboxes directly, so it throws on rows whose volume was never set; most test rows
            /// leave VolumeTarget as DBNull.
            /// </summary>
            public decimal VolumeTarget => (decimal)this["VolumeTarget"];
            public decimal VolumeRequested => (decimal)this["VolumeRequested"];
        }
    }
}
