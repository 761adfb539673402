/*
 * Holds one contract and what hangs off it in five in-memory tables: the contract, its positions,
 * the links from positions to condition types, the condition types and the remarks. The
 * constructor registers the tables with the DataSet. Each table is paired with a row class whose
 * properties read columns by name, and NewRowFromBuilder makes the table create that row class. No
 * DataRelations are added here, so any lookup between tables goes by IDs in the code that reads
 * them, as the tests do by ContractPositionID and MaterialHierarchyNodeID.
 */
using System;
using System.Data;

namespace WebApplication1
{
    /// <summary>
    /// Typed DataSet of a contract: its positions, their condition links, the condition types and
    /// the remarks.
    /// </summary>
    public class ContractDataSet : DataSet
    {
        /// <summary>
        /// The tables exist as soon as the DataSet does; the constructor only registers them.
        /// </summary>
        public ContractDataTable Contract { get; } = new ContractDataTable();
        public ContractPositionDataTable ContractPosition { get; } = new ContractPositionDataTable();
        public ContractPosition_rl_ConditionTypeDataTable ContractPosition_rl_ConditionType { get; } = new ContractPosition_rl_ConditionTypeDataTable();
        public ConditionTypeDataTable ConditionType { get; } = new ConditionTypeDataTable();
        public RemarkDataTable Remark { get; } = new RemarkDataTable();

        public ContractDataSet()
        {
            DataSetName = "ContractDataSet";
            // Once added, one AcceptChanges, RejectChanges or GetChanges on the DataSet covers all
            // five tables. A DataTable can belong to only one DataSet, so these instances cannot
            // be added to another.
            Tables.AddRange(new DataTable[] { Contract, ContractPosition, ContractPosition_rl_ConditionType, ConditionType, Remark });
        }

        public class ContractDataTable : TypedTable<ContractRow>
        {
            /// <summary>
            /// Contract has only an ID column. The base constructor gets the table name, then pairs
            /// of a column name and its type.
            /// </summary>
            public ContractDataTable() : base("Contract", "ID", typeof(int)) { }
            /// <summary>
            /// DataTable calls this for every new row, including rows from NewRow and from
            /// Rows.Add(values). Every row of the table is therefore a ContractRow, and casting
            /// Select results to it succeeds.
            /// </summary>
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ContractRow(builder);
        }

        public class ContractRow : DataRow
        {
            internal ContractRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// Unboxes directly, so a row whose ID is DBNull throws InvalidCastException here.
            /// </summary>
            public int ID => (int)this["ID"];
        }

        public class ContractPositionDataTable : TypedTable<ContractPositionRow>
        {
            public ContractPositionDataTable() : base("ContractPosition",
                "ID", typeof(int), "ContractID", typeof(int), "ContractLine", typeof(short),
                "MaterialHierarchyNodeID", typeof(int), "RequestPositionID", typeof(int), "StatusID", typeof(short),
                "NetPrice", typeof(decimal), "NetPriceBelowLimit", typeof(bool), "VolumeTarget", typeof(decimal),
                "VolumeRequested", typeof(decimal), "UpdateUser", typeof(string), "UpdateFunction", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ContractPositionRow(builder);
            /// <summary>
            /// The row must come from this table's NewRow and must not be in a table yet; otherwise
            /// Rows.Add throws ArgumentException.
            /// </summary>
            public void AddContractPositionRow(ContractPositionRow row) => Rows.Add(row);
        }

        public class ContractPositionRow : DataRow
        {
            internal ContractPositionRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// The value-type getters unbox without a null check. Reading a column that holds
            /// DBNull throws, so test IsNull first. The tests leave VolumeTarget and NetPrice as
            /// DBNull on some positions.
            /// </summary>
            public int ID { get => (int)this["ID"]; set => this["ID"] = value; }
            public int ContractID { get => (int)this["ContractID"]; set => this["ContractID"] = value; }
            public short ContractLine { get => (short)this["ContractLine"]; set => this["ContractLine"] = value; }
            public int MaterialHierarchyNodeID { get => (int)this["MaterialHierarchyNodeID"]; set => this["MaterialHierarchyNodeID"] = value; }
            public int RequestPositionID { get => (int)this["RequestPositionID"]; set => this["RequestPositionID"] = value; }
            public short StatusID { get => (short)this["StatusID"]; set => this["StatusID"] = value; }
            /// <summary>
            /// Read-only here; NetPrice is written through the indexer, as the tests do.
            /// </summary>
            public decimal NetPrice => (decimal)this["NetPrice"];
            public bool NetPriceBelowLimit { get => (bool)this["NetPriceBelowLimit"]; set => this["NetPriceBelowLimit"] = value; }
            public decimal VolumeTarget { get => (decimal)this["VolumeTarget"]; set => this["VolumeTarget"] = value; }
            public decimal VolumeRequested { get => (decimal)this["VolumeRequested"]; set => this["VolumeRequested"] = value; }
            /// <summary>
            /// "as string" turns DBNull into null instead of throwing.
            /// </summary>
            public string UpdateUser { get => this["UpdateUser"] as string; set => this["UpdateUser"] = value; }
            public string UpdateFunction { get => this["UpdateFunction"] as string; set => this["UpdateFunction"] = value; }
        }

        public class ContractPosition_rl_ConditionTypeDataTable : TypedTable<ContractPosition_rl_ConditionTypeRow>
        {
            /// <summary>
            /// There is no ID column. A link is told apart by its ContractPositionID and
            /// ConditionTypeID, which is how the tests look links up.
            /// </summary>
            public ContractPosition_rl_ConditionTypeDataTable() : base("ContractPosition_rl_ConditionType",
                "ContractPositionID", typeof(int), "ConditionTypeID", typeof(int), "Percentage", typeof(decimal),
                "Amount", typeof(decimal), "CascadingTrue", typeof(bool), "CombinePercentage", typeof(bool),
                "UpdateUser", typeof(string), "UpdateFunction", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ContractPosition_rl_ConditionTypeRow(builder);
            public void AddContractPosition_rl_ConditionTypeRow(ContractPosition_rl_ConditionTypeRow row) => Rows.Add(row);
        }

        public class ContractPosition_rl_ConditionTypeRow : DataRow
        {
            internal ContractPosition_rl_ConditionTypeRow(DataRowBuilder builder) : base(builder) { }
            public int ContractPositionID { get => (int)this["ContractPositionID"]; set => this["ContractPositionID"] = value; }
            public int ConditionTypeID { get => (int)this["ConditionTypeID"]; set => this["ConditionTypeID"] = value; }
            public decimal Percentage { get => (decimal)this["Percentage"]; set => this["Percentage"] = value; }
            public decimal Amount { get => (decimal)this["Amount"]; set => this["Amount"] = value; }
            public bool CascadingTrue { get => (bool)this["CascadingTrue"]; set => this["CascadingTrue"] = value; }
            public bool CombinePercentage { get => (bool)this["CombinePercentage"]; set => this["CombinePercentage"] = value; }
            public string UpdateUser { get => this["UpdateUser"] as string; set => this["UpdateUser"] = value; }
            public string UpdateFunction { get => this["UpdateFunction"] as string; set => this["UpdateFunction"] = value; }
        }

        public class ConditionTypeDataTable : TypedTable<ConditionTypeRow>
        {
            public ConditionTypeDataTable() : base("ConditionType", "ID", typeof(int), "Code", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new ConditionTypeRow(builder);
        }

        public class ConditionTypeRow : DataRow
        {
            internal ConditionTypeRow(DataRowBuilder builder) : base(builder) { }
            public int ID => (int)this["ID"];
            /// <summary>
            /// The code names the run-time columns of MaterialHierarchy: code K1 in the tests
            /// matches K1_Percentage and K1_Amount.
            /// </summary>
            public string Code => this["Code"] as string;
        }

        public class RemarkDataTable : TypedTable<RemarkRow>
        {
            /// <summary>
            /// RefID and RemarkTypeID have no typed properties and are read through the indexer.
            /// </summary>
            public RemarkDataTable() : base("Remark", "RefID", typeof(int), "RemarkTypeID", typeof(int),
                "Remark", typeof(string), "CreateDate", typeof(DateTime), "UpdateUser", typeof(string)) { }
            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new RemarkRow(builder);
        }

        public class RemarkRow : DataRow
        {
            internal RemarkRow(DataRowBuilder builder) : base(builder) { }
            public string Remark => this["Remark"] as string;
            /// <summary>
            /// Throws if CreateDate is DBNull, while the string properties give null.
            /// </summary>
            public DateTime CreateDate => (DateTime)this["CreateDate"];
            public string UpdateUser => this["UpdateUser"] as string;
        }
    }
}
