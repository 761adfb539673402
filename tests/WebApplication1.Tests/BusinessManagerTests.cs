/*
 * Exercises MaterialHierarchyBM and ContractBM on tables built in memory. The helpers set up a
 * contract, its positions and condition links, and a hierarchy table carrying K1/K2 condition
 * columns, so each test states its data inline. The tests pin down five behaviours: filtering
 * hierarchy levels, merging contract values into the hierarchy and pruning it, the contract ID
 * fallback, writing edited hierarchy values back as positions and links, and repeating that write
 * before a save.
 */
using System;
using System.Data;
using System.Linq;
using BL.BusinessManager;
using WebApplication1;
using Xunit;

namespace WebApplication1.Tests
{
    public class BusinessManagerTests
    {
        // id, code, parent code, level, type, material id (0: none), MRDR
        private static MaterialHierarchyDataSet.MaterialHierarchyDataTable Hierarchy(params object[][] rows)
        {
            var table = new MaterialHierarchyDataSet.MaterialHierarchyDataTable();
            // These names match the codes K1 and K2 that Contract() puts in ConditionType.
            foreach (string column in new[] { "K1_Percentage", "K1_Amount", "K2_Percentage", "K2_Amount" })
                table.Columns.Add(column, typeof(decimal));
            foreach (object[] r in rows)
            {
                DataRow row = table.NewRow();
                row["MaterialHierarchyNodeID"] = r[0];
                row["MaterialHierarchyNodeCode"] = r[1];
                row["ParentMaterialHierarchyNodeCode"] = r[2];
                row["HierarchyLevel"] = r[3];
                row["HierarchyTypeDescription"] = r[4];
                // A material ID of 0 leaves the column DBNull; r[5] must be a boxed int or the
                // cast throws.
                if ((int)r[5] != 0) row["Material_MARA_ID"] = r[5];
                if (r[6] != null) row["Mrdr_MATNR"] = r[6];
                table.Rows.Add(row);
            }
            // As the page holds it: loaded and accepted, then edited.
            table.AcceptChanges();
            // After AcceptChanges the rows are Unchanged, so the values a test sets afterwards
            // mark them Modified.
            return table;
        }

        private static ContractDataSet Contract()
        {
            var ds = new ContractDataSet();
            // Fills the single ID column, so getContractID yields 100.
            ds.Contract.Rows.Add(100);
            ds.ConditionType.Rows.Add(1, "K1");
            ds.ConditionType.Rows.Add(2, "K2");
            return ds;
        }

        private static void Position(ContractDataSet ds, int id, int nodeID, object volumeTarget = null, object netPrice = null)
        {
            DataRow row = ds.ContractPosition.NewRow();
            row["ID"] = id;
            row["ContractID"] = 100;
            row["MaterialHierarchyNodeID"] = nodeID;
            // Cast to short so the boxed value already has the column's type.
            row["StatusID"] = (short)0;
            row["NetPriceBelowLimit"] = false;
            // A null argument becomes DBNull, so a position can have no target or no price.
            row["VolumeTarget"] = volumeTarget ?? DBNull.Value;
            row["NetPrice"] = netPrice ?? DBNull.Value;
            ds.ContractPosition.Rows.Add(row);
        }

        private static void Link(ContractDataSet ds, int positionID, int conditionTypeID, decimal percentage, decimal amount) =>
            ds.ContractPosition_rl_ConditionType.Rows.Add(positionID, conditionTypeID, percentage, amount, true, false);

        /// <summary>
        /// Sorting makes the assertions independent of row order.
        /// </summary>
        private static int[] IDs(DataTable table) =>
            table.Rows.Cast<DataRow>().Select(row => (int)row["MaterialHierarchyNodeID"]).OrderBy(id => id).ToArray();

        [Fact]
        public void FilteredHierarchyGivesTheFirstRowsLevelForRootAndTheChildrenOfAParent()
        {
            var table = Hierarchy(
                new object[] { 1, "A", null, 1, "PRODH", 0, null },
                new object[] { 11, "A1", "A", 2, "PRODH", 0, null },
                new object[] { 2, "B", null, 1, "PRODH", 0, null },
                new object[] { 12, "A2", "A", 2, "PRODH", 0, null });
            var bm = new MaterialHierarchyBM();

            // ROOT takes the level of the first row, 1, so the result is nodes 1 and 2. Code A
            // gives its children 11 and 12.
            Assert.Equal(new[] { 1, 2 }, IDs(bm.GetMaterialHierarchyDataTableFiltered(table, "ROOT")));
            Assert.Equal(new[] { 11, 12 }, IDs(bm.GetMaterialHierarchyDataTableFiltered(table, "A")));
            // B has no children, and the result is an empty table without even the hierarchy's
            // columns.
            DataTable none = bm.GetMaterialHierarchyDataTableFiltered(table, "B");
            Assert.Empty(none.Rows);
            Assert.Empty(none.Columns);
        }

        [Fact]
        public void HierarchyForContractFillsContractValuesAndPrunesLeaves()
        {
            object[][] rows =
            {
                new object[] { 1, "A", null, 1, "PRODH", 0, null },
                new object[] { 11, "A1", "A", 2, "PRODH", 0, null },
                new object[] { 111, "M1", "A1", 3, "PRODH", 5001, "MR1" },
                new object[] { 112, "M2", "A1", 3, "PRODH", 5002, null },
                new object[] { 113, "N", "A1", 3, "PRODH", 0, null },
                new object[] { 12, "BONUS", "A", 2, "BONUS_PRODH", 5003, "MR3" },
                new object[] { 13, "C", "A", 2, "PRODH", 0, null },
                new object[] { 2, "D", null, 1, "PRODH", 0, null },
                new object[] { 21, "M4", "D", 2, "PRODH", 5004, "MR4" },
            };
            ContractDataSet ds = Contract();
            Position(ds, 1, 1, volumeTarget: 10m);
            Position(ds, 2, 111, netPrice: 5m);
            Position(ds, 3, 13);
            Link(ds, 1, 1, 10m, 20m);
            ds.Remark.Rows.Add(1, 2, "other type", new DateTime(2013, 1, 1), "admin");
            ds.Remark.Rows.Add(1, 1, "agreed", new DateTime(2013, 1, 1), "admin");
            var bm = new MaterialHierarchyBM();

            // Positions sit on nodes 1, 111 and 13. The expected set drops 112 (a material without
            // MRDR), 113 (a leaf with neither material nor position) and 12 (the BONUS_PRODH row).
            // It keeps 13 (a leaf with a position) and 21 (a material with MRDR but no position).
            DataTable all = bm.GetMaterialHierarchy4Contract(ds, Hierarchy(rows), ds.ConditionType, false);
            Assert.Equal(new[] { 1, 2, 11, 13, 21, 111 }, IDs(all));
            DataRow a = all.Select("MaterialHierarchyNodeID = 1")[0];
            Assert.Equal(10m, a["VolumeTarget"]);
            // Link 1 puts position 1, on node 1, under K1 with 10 and 20, so they land in
            // K1_Percentage and K1_Amount.
            Assert.Equal(10m, a["K1_Percentage"]);
            Assert.Equal(20m, a["K1_Amount"]);
            // Only the tail of the remark text is fixed: the type-1 remark "agreed" comes last,
            // after the user in "(+admin)".
            Assert.EndsWith("(+admin): agreed", (string)a["Remark"]);
            Assert.Equal(5m, all.Select("MaterialHierarchyNodeID = 111")[0]["NetPrice"]);

            DataTable contractOnly = bm.GetMaterialHierarchy4Contract(ds, Hierarchy(rows), ds.ConditionType, true);
            // Limited to the contract, only nodes with positions (1, 13, 111) stay, plus 11 as
            // parent of 111. D and 21 go because nothing under D has a position.
            Assert.Equal(new[] { 1, 11, 13, 111 }, IDs(contractOnly));
        }

        [Fact]
        public void ContractIDIsMinusOneWithoutAContract()
        {
            // Both a null DataSet and one without a Contract row give -1.
            Assert.Equal(-1, ContractBM.getContractID(null));
            Assert.Equal(-1, ContractBM.getContractID(new ContractDataSet()));
            Assert.Equal(100, ContractBM.getContractID(Contract()));
        }

        // Node 1 keeps its position (5) and edits its links, node 2 lost all values, nodes 3 and 4 are new.
        private static ContractDataSet FillContract()
        {
            ContractDataSet ds = Contract();
            Position(ds, 5, 1, volumeTarget: 1m);
            // Position -3 already has a new, negative ID. Node 2 gets no values in the hierarchy,
            // so this position and its link are expected to vanish.
            Position(ds, -3, 2, volumeTarget: 2m);
            Link(ds, 5, 1, 1m, 1m);
            Link(ds, 5, 2, 1m, 1m);
            Link(ds, -3, 1, 1m, 1m);
            var hierarchy = Hierarchy(
                new object[] { 1, "A", null, 1, "PRODH", 0, null },
                new object[] { 2, "B", null, 1, "PRODH", 0, null },
                new object[] { 3, "C", null, 1, "PRODH", 0, null },
                new object[] { 4, "D", null, 1, "PRODH", 0, null });
            hierarchy.Rows[0]["VolumeTarget"] = 10m;
            hierarchy.Rows[0]["K2_Percentage"] = 2m;
            hierarchy.Rows[2]["NetPrice"] = 0m;
            hierarchy.Rows[2]["K1_Percentage"] = 3m;
            hierarchy.Rows[3]["K2_Amount"] = 8m;
            // Writes the hierarchy's values back into positions and links.
            new ContractBM().FillContractDataSetWithHierarchyNodeConditions(ds, ds.ConditionType, hierarchy);
            return ds;
        }

        private static DataRow[] Links(ContractDataSet ds, int positionID) =>
            ds.ContractPosition_rl_ConditionType.Select("ContractPositionID = " + positionID, "ConditionTypeID");

        [Fact]
        public void FillContractCreatesUpdatesAndDropsPositions()
        {
            ContractDataSet ds = FillContract();
            var positions = ds.ContractPosition.Select("", "MaterialHierarchyNodeID").Cast<ContractDataSet.ContractPositionRow>().ToArray();

            Assert.Equal(new[] { 1, 3, 4 }, positions.Select(p => p.MaterialHierarchyNodeID));
            // Position 5 is kept. The positions created for nodes 3 and 4 get -4 and -5, counting
            // down past the lowest existing ID, -3.
            Assert.Equal(new[] { 5, -4, -5 }, positions.Select(p => p.ID));
            Assert.Equal(10m, positions[0].VolumeTarget);
            Assert.Equal(DBNull.Value, positions[1]["NetPrice"]);
            // The links of the dropped position -3 are removed with it.
            Assert.Empty(Links(ds, -3));
        }

        [Fact]
        public void FillContractAddsUpdatesAndRemovesConditionLinks()
        {
            ContractDataSet ds = FillContract();

            DataRow updated = Assert.Single(Links(ds, 5));
            // Node 1 now carries only K2_Percentage 2. The K1 link of position 5 is removed, and
            // its K2 link becomes 2 with an amount of 0 where the hierarchy held DBNull.
            Assert.Equal(new object[] { 2, 2m, 0m }, new[] { updated["ConditionTypeID"], updated["Percentage"], updated["Amount"] });
            DataRow added = Assert.Single(Links(ds, -4));
            // Node 3's K1_Percentage 3 yields a new link with amount 0.
            Assert.Equal(new object[] { 1, 3m, 0m }, new[] { added["ConditionTypeID"], added["Percentage"], added["Amount"] });
            // Node 4 has only K2_Amount 8, which gives one link carrying that amount.
            Assert.Equal(8m, Assert.Single(Links(ds, -5))["Amount"]);
        }

        [Fact]
        public void FillContractAgainBeforeSavingKeepsThePendingChanges()
        {
            // The stored contract, then Save clicked twice with the same values.
            ContractDataSet ds = Contract();
            Position(ds, 5, 1, volumeTarget: 1m);
            Link(ds, 5, 1, 1m, 1m);
            // Makes position 5 and its link Unchanged, as if just loaded from storage.
            ds.AcceptChanges();
            var hierarchy = Hierarchy(
                new object[] { 1, "A", null, 1, "PRODH", 0, null },
                new object[] { 2, "B", null, 1, "PRODH", 0, null });
            hierarchy.Rows[0]["VolumeTarget"] = 10m;
            hierarchy.Rows[0]["K1_Percentage"] = 2m;
            hierarchy.Rows[1]["K2_Amount"] = 8m;
            new ContractBM().FillContractDataSetWithHierarchyNodeConditions(ds, ds.ConditionType, hierarchy);
            // The second call sees the same values and must neither add duplicates nor change the
            // states the first call left.
            new ContractBM().FillContractDataSetWithHierarchyNodeConditions(ds, ds.ConditionType, hierarchy);

            // Exactly two rows each: position 5 and its K1 link stay Modified, while node 2's new
            // position and its K2 link stay Added rather than turning Modified.
            Assert.Equal(new[] { DataRowState.Modified, DataRowState.Added },
                ds.ContractPosition.Select("", "MaterialHierarchyNodeID").Select(p => p.RowState).ToArray());
            Assert.Equal(new[] { DataRowState.Modified, DataRowState.Added },
                ds.ContractPosition_rl_ConditionType.Select("", "ConditionTypeID").Select(l => l.RowState).ToArray());
        }
    }
}
