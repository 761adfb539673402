/*
 * Prepares material hierarchy tables for display. One method returns the rows under a given parent
 * node, or the top level when the parent is "ROOT". The other copies data from each live contract
 * position onto the matching hierarchy rows: volumes, price flag, status, the first reject remark,
 * the net price and the condition-type values. It then prunes the tree recursively from the
 * smallest HierarchyLevel value. Pruning only marks rows deleted. DataTable.Select skips deleted
 * rows by default, so later lookups already see the pruned tree, and AcceptChanges removes the
 * rows at the end.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.Data.OleDb;
using WebApplication1;
using System.Data;

namespace BL.BusinessManager
{
    public class MaterialHierarchyBM
    {
        /// <summary>
        /// Returns a new table and leaves the input untouched. When the input is empty or nothing
        /// matches, the result is an empty table with no columns.
        /// </summary>
        public DataTable GetMaterialHierarchyDataTableFiltered(MaterialHierarchyDataSet.MaterialHierarchyDataTable dtMaterialHierarchy, string Parent)
        {
            var dtMaterialHierarchyFilter = new DataTable();
            EnumerableRowCollection<MaterialHierarchyDataSet.MaterialHierarchyRow> resultRows;
            if (dtMaterialHierarchy.Rows.Count > 0)
            {
                // The top level is the HierarchyLevel of the first row. For example, if row 0 has
                // level 1, every level-1 row is returned.
                if (Parent == "ROOT")
                {
                    resultRows = (from results in dtMaterialHierarchy.AsEnumerable()
                                  where results.HierarchyLevel == dtMaterialHierarchy[0].HierarchyLevel
                                  select results);

                    // The Count guard is needed because CopyToDataTable throws on an empty
                    // sequence.
                    if (resultRows.Count() > 0) dtMaterialHierarchyFilter = resultRows.CopyToDataTable();
                }
                else
                {
                    resultRows = (from results in dtMaterialHierarchy.AsEnumerable()
                                  where results.ParentMaterialHierarchyNodeCode == Parent
                                  select results);

                    if (resultRows.Count() > 0) dtMaterialHierarchyFilter = resultRows.CopyToDataTable();
                }
            }

            return dtMaterialHierarchyFilter;
        }
        /// <summary>
        /// Changes dtMaterialHierarchy in place and returns that same table. Nothing happens unless
        /// the contract table holds exactly one row.
        /// </summary>
        public DataTable GetMaterialHierarchy4Contract(ContractDataSet dsContract, DataTable dtMaterialHierarchy, ContractDataSet.ConditionTypeDataTable dtConditionType, bool ShowOnlyContractNodes)
        {
            // data in new column non mappable to Hierarchy Select() 
            string percentage = "_Percentage";
            string amount = "_Amount";
            string NetPrice = "NetPrice";

            if (dsContract.Contract.Rows.Count == 1)
            {
                // Collects the node IDs of the contract's live positions. Pruning uses this list
                // to decide which nodes to keep.
                List<int> ContractMaterialHierarchyNodeIDList = new List<int>();

                foreach (ContractDataSet.ContractPositionRow rowCP in dsContract.ContractPosition.Rows)
                {
                    // Deleted rows are skipped because reading the current values of a deleted
                    // DataRow throws.
                    if (!(rowCP.RowState == DataRowState.Deleted))
                    {
                        ContractMaterialHierarchyNodeIDList.Add(rowCP.MaterialHierarchyNodeID);

                        DataRow[] foundRows = dtMaterialHierarchy.Select("MaterialHierarchyNodeID = " + rowCP.MaterialHierarchyNodeID);

                        foreach (DataRow rowDT in foundRows)
                        {
                            if (rowCP["VolumeTarget"] != DBNull.Value) rowDT["VolumeTarget"] = rowCP.VolumeTarget;
                            else rowDT["VolumeTarget"] = DBNull.Value;
                            if (rowCP["VolumeRequested"] != DBNull.Value) rowDT["VolumeRequested"] = rowCP.VolumeRequested;
                            else rowDT["VolumeRequested"] = DBNull.Value;

                            rowDT["NetPriceBelowLimit"] = rowCP.NetPriceBelowLimit;
                            rowDT["ContractPositionState"] = (int)rowCP.StatusID;

                            var args = "RefID = " + rowCP.ID + " and RemarkTypeID = " + (int)RemarkTypeEnum.ContractPosition_Reject_Reason;
                            // Only reject reasons (type 1) are used, and only the first match is shown.
                            var foundRemarkRows = (ContractDataSet.RemarkRow[])dsContract.Remark.Select(args);
                            if (foundRemarkRows.Count() > 0)
                            {
                                // Builds text such as "short date (+user): remark text" from the
                                // first matching reject remark.
                                rowDT["Remark"] = (string.Format("{0:d}", foundRemarkRows[0].CreateDate)) + " (+" + foundRemarkRows[0].UpdateUser + "): " + foundRemarkRows[0].Remark;
                            }
                            else rowDT["Remark"] = "no remark";

                            // Only rows that carry a material receive the net price.
                            if (rowDT["Material_MARA_ID"] != DBNull.Value)
                            {
                                if (rowCP["NetPrice"] != DBNull.Value) rowDT[NetPrice] = rowCP.NetPrice;
                                else rowDT[NetPrice] = DBNull.Value;
                            }
                                                        
                            foreach (DataRow rowCPRL in dsContract.ContractPosition_rl_ConditionType.Select("ContractPositionID = " + rowCP.ID))
                            {
                                ContractDataSet.ContractPosition_rl_ConditionTypeRow rowCPRL2 = (ContractDataSet.ContractPosition_rl_ConditionTypeRow)rowCPRL;
                                string conditionType = "ID = " + rowCPRL2.ConditionTypeID;
                                var foundConditionTypeRows = dtConditionType.Select(conditionType);
                                // A condition value is written only when the condition-type ID
                                // matches exactly one row.
                                if (foundConditionTypeRows.Count() == 1)
                                {
                                    // Column names come from the condition-type code. For example,
                                    // code "ABC" writes to "ABC_Percentage" and "ABC_Amount", so
                                    // both columns must already exist in dtMaterialHierarchy.
                                    string conditionTypeCode = foundConditionTypeRows[0]["Code"] + percentage;
                                    string amountTypeCode = foundConditionTypeRows[0]["Code"] + amount;
                                    rowDT[conditionTypeCode] = rowCPRL2.Percentage;
                                    rowDT[amountTypeCode] = rowCPRL2.Amount;
                                }
                            }
                        }
                    }
                }
                //rows without Contract - delete
                if (dtMaterialHierarchy.Rows.Count > 0)
                {
                    // The Min aggregate in the filter finds the smallest level. Pruning then
                    // starts once from each row at that level.
                    int ToDeleteHierarchyLevel = Convert.ToInt16(dtMaterialHierarchy.Select("HierarchyLevel = Min(HierarchyLevel)")[0]["HierarchyLevel"]);
                    var resultMaterialHierarchyRows = (MaterialHierarchyDataSet.MaterialHierarchyRow[])dtMaterialHierarchy.Select("HierarchyLevel = " + ToDeleteHierarchyLevel);
                    foreach (MaterialHierarchyDataSet.MaterialHierarchyRow rowTopLevel in resultMaterialHierarchyRows)
                    {
                        DeleteNodeWithoutChild(rowTopLevel, dtMaterialHierarchy, ContractMaterialHierarchyNodeIDList, ShowOnlyContractNodes);
                    }

                    // Commits the deletions made while pruning, which removes those rows from the
                    // table.
                    dtMaterialHierarchy.AcceptChanges();
                }
            }
            return dtMaterialHierarchy;
        }

        /// <summary>
        /// Handles a leaf and a branch differently. A leaf is marked deleted if any of these hold:
        /// it has no Material_MARA_ID, ShowOnlyContractNodes is set and the node is not on the
        /// contract, it is a level-2 BONUS_PRODH node, or it has no Mrdr_MATNR. A branch is removed
        /// only once all of its children are gone and it is not on the contract itself.
        /// </summary>
        private void DeleteNodeWithoutChild(MaterialHierarchyDataSet.MaterialHierarchyRow ToDeleteMaterialHierarchyRow, System.Data.DataTable dtMaterialHierarchy, List<int> ContractMaterialHierarchyNodeIDList, bool ShowOnlyContractNodes)
        {
            // A null code becomes an empty string, and single quotes are doubled so the code stays
            // valid inside the filter literal.
            var args = "ParentMaterialHierarchyNodeCode = '" + (ToDeleteMaterialHierarchyRow.MaterialHierarchyNodeCode ?? string.Empty).Replace("'", "''") + "'";
            var resultDataRows = (MaterialHierarchyDataSet.MaterialHierarchyRow[])dtMaterialHierarchy.Select(args);
            if (resultDataRows.Count() == 0)
            {
                if (ToDeleteMaterialHierarchyRow["Material_MARA_ID"] == DBNull.Value ||
                   (ShowOnlyContractNodes && !ContractMaterialHierarchyNodeIDList.Contains(ToDeleteMaterialHierarchyRow.MaterialHierarchyNodeID)) ||
                   (ToDeleteMaterialHierarchyRow.HierarchyTypeDescription == "BONUS_PRODH" && ToDeleteMaterialHierarchyRow.HierarchyLevel == 2) ||
                    ToDeleteMaterialHierarchyRow["Mrdr_MATNR"] == DBNull.Value)
                {
                    ToDeleteMaterialHierarchyRow.Delete();
                }
            }
            else
            {
                foreach (MaterialHierarchyDataSet.MaterialHierarchyRow rowNow in resultDataRows)
                {
                    // Children that are on the contract are kept, and their subtrees are not
                    // visited.
                    if (!ContractMaterialHierarchyNodeIDList.Contains(rowNow.MaterialHierarchyNodeID))
                    {
                        DeleteNodeWithoutChild(rowNow, dtMaterialHierarchy, ContractMaterialHierarchyNodeIDList, ShowOnlyContractNodes);
                    }
                }

                // The same filter is run again. Rows deleted in the loop no longer match, so zero
                // means every child was pruned. For example, a node whose two children were both
                // leaves without a material ends up with zero matches and is deleted unless it is
                // on the contract.
                if (dtMaterialHierarchy.Select(args).Count() == 0 && (!ContractMaterialHierarchyNodeIDList.Contains(ToDeleteMaterialHierarchyRow.MaterialHierarchyNodeID))) ToDeleteMaterialHierarchyRow.Delete();
            }
        }

    }
}
