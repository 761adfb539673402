/*
 * Builds and maintains contract positions and their condition links in a ContractDataSet from a
 * table of material hierarchy nodes. getFilledTable first reduces the node table to rows that
 * carry a volume, a net price or any condition value, and keeps one row per node.
 * FillContractDataSetWithHierarchyNodeConditions then deletes positions whose node is no longer in
 * that table. It creates or updates one position per remaining node and creates, updates or
 * deletes one link row per condition type. Rows whose values end up as before are set back to
 * Unchanged, so only real differences stay pending in the dataset. getContractID separately reads
 * the ID of the first contract row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WebApplication1;
using System.Data;

namespace BL.BusinessManager
{
    /// <summary>
    /// Has no fields; the instance methods work only on the dataset and tables passed in.
    /// </summary>
    public class ContractBM
    {
        /// <summary>
        /// Methode zur Ermittlung der ContractID in einem Contract-Dataset
        /// </summary>
        /// <param name="dsContract">Contract-Dataset</param>
        /// <returns>ContractID</returns>
        public static int getContractID(ContractDataSet dsContract)
        {
            // -1 is the result for a null dataset or one without contract rows; otherwise the ID
            // of the first row is returned, however many rows there are.
            int contractID = -1;
            if (dsContract != null && dsContract.Contract.Rows.Count > 0)
                contractID = dsContract.Contract.First().ID;
            return contractID;
        }

        /// <summary>
        /// Returns a copy of the node table with empty rows and repeated nodes removed, and leaves
        /// the input table as it is. Rows are cast to MaterialHierarchyRow, so the table must be of
        /// that typed kind and hold every condition column named below.
        /// </summary>
        private DataTable getFilledTable(DataTable table, DataTable dtConditionType)
        {
            string _Percentage = "_Percentage";
            string _Amount = "_Amount";

            HashSet<int> hsNodeIDs = new HashSet<int>();
            // Two column names per condition type: with codes A and B the set holds A_Percentage,
            // A_Amount, B_Percentage and B_Amount. A repeated code adds nothing.
            HashSet<string> hsConditionColumns = new HashSet<string>();

            foreach (ContractDataSet.ConditionTypeRow item in dtConditionType.Rows)
            {
                hsConditionColumns.Add(item.Code + _Percentage);
                hsConditionColumns.Add(item.Code + _Amount);
            }

            DataTable dtTemp = table.Copy();

            foreach (DataRow drResultRow in dtTemp.Rows)
            {
                // A row survives when any of VolumeTarget, VolumeRequested or Netprice is set;
                // only when all three are DBNull are the condition columns checked, and the first
                // set one keeps the row.
                bool rowShoudDelete = true;
                if (drResultRow["VolumeTarget"] == DBNull.Value &&
                    drResultRow["VolumeRequested"] == DBNull.Value &&
                    drResultRow["Netprice"] == DBNull.Value)
                {
                    foreach (string colName in hsConditionColumns)
                    {
                        if (drResultRow[colName] != DBNull.Value)
                        {
                            rowShoudDelete = false;
                            break;
                        }
                    }
                }
                else
                    rowShoudDelete = false;

                if (rowShoudDelete)
                    drResultRow.Delete();
                else
                {
                    // HashSet.Add returns false for a node already seen, so of the kept rows only
                    // the first per MaterialHierarchyNodeID survives. Rows deleted as empty never
                    // enter the set.
                    if (!hsNodeIDs.Add(((MaterialHierarchyDataSet.MaterialHierarchyRow)drResultRow).MaterialHierarchyNodeID))
                        drResultRow.Delete();
                }
            }

            // Removes the rows marked deleted, so the returned table holds only the kept rows, all
            // Unchanged.
            dtTemp.AcceptChanges();
            return dtTemp;
        }

        /// <summary>
        /// Does nothing unless the dataset holds exactly one contract. Positions are matched by
        /// MaterialHierarchyNodeID and link rows by position ID and condition type ID. The row
        /// states left in the dataset show what must be saved.
        /// </summary>
        public void FillContractDataSetWithHierarchyNodeConditions(ContractDataSet dsContract,
            DataTable dtConditionType,
            DataTable dtMaterialHierarchy)
        {
            if (dsContract.Contract.Rows.Count == 1)
            {
                int contractID = dsContract.Contract[0].ID;
                short contractLine = 1;
                int tempContractPositionRowID = 0;
                bool isDirty = false;
                bool isNewContractPosition = false;

                string _Percentage = "_Percentage";
                string _Amount = "_Amount";
                string strNetPrice = "NetPrice";

                // Select() leaves out positions that are marked deleted.
                if (dsContract.ContractPosition.Select().Length > 0)
                {
                    // New positions get negative IDs below every existing one. With existing IDs 5
                    // and 7 the start is 0, and new rows get -1, -2. With an existing -3 the next
                    // new row gets -4.
                    tempContractPositionRowID = Convert.ToInt32(dsContract.ContractPosition.Select("ID = Min(ID)")[0]["ID"]);
                    if (tempContractPositionRowID > 0)
                        tempContractPositionRowID = 0;
                    // New positions get the line numbers after the highest existing one.
                    if (dsContract.ContractPosition.Compute("Max(ContractLine)", "") is short maxContractLine)
                        contractLine = (short)(maxContractLine + 1);
                }

                // Positions and link rows are built only from the filtered nodes, not from
                // dtMaterialHierarchy itself.
                DataTable dtHierarchyNodeSortedConditions = getFilledTable(dtMaterialHierarchy, dtConditionType);


                foreach (ContractDataSet.ContractPositionRow drContractPosition in dsContract.ContractPosition.ToList<ContractDataSet.ContractPositionRow>())
                {
                    // A position whose node has no row in the filtered table is deleted together
                    // with its condition links.
                    DataRow[] foundHN = dtHierarchyNodeSortedConditions.Select("MaterialHierarchyNodeID = " + drContractPosition.MaterialHierarchyNodeID);
                    if (foundHN.Count() == 0)
                    {
                        var crossTableRows = from r in dsContract.ContractPosition_rl_ConditionType
                                             where r.RowState != DataRowState.Deleted &&
                                             r.ContractPositionID == drContractPosition.ID
                                             select r;
                        // ToList takes a snapshot: deleting an added link removes it from the table.
                        foreach (var crossTableRow in crossTableRows.ToList())
                            crossTableRow.Delete();


                        drContractPosition.Delete();
                    }
                }



                //ContractPosition-Rows aufbauen

                MaterialHierarchyDataSet.MaterialHierarchyRow rowCurrent;

                foreach (DataRow drHN in dtHierarchyNodeSortedConditions.Rows)
                {
                    rowCurrent = (MaterialHierarchyDataSet.MaterialHierarchyRow)drHN;
                    isDirty = false;
                    isNewContractPosition = false;
                    ContractDataSet.ContractPositionRow CurrentContractPositionRow = null;
                    ContractDataSet.ContractPositionRow rowTemp = null;

                    DataRow[] drFoundContractPosition =
                        dsContract.ContractPosition.Select("MaterialHierarchyNodeID = " +
                        rowCurrent.MaterialHierarchyNodeID);

                    // Select leaves out deleted positions, so a node whose position was deleted
                    // gets a new one.
                    if (drFoundContractPosition.Count() == 0)
                    {
                        isNewContractPosition = true;

                        tempContractPositionRowID--;
                        CurrentContractPositionRow =
                            (ContractDataSet.ContractPositionRow)dsContract.ContractPosition.NewRow();
                        CurrentContractPositionRow.ID = tempContractPositionRowID;
                        CurrentContractPositionRow.ContractID = contractID;
                        CurrentContractPositionRow.ContractLine = contractLine++;
                        CurrentContractPositionRow.NetPriceBelowLimit = false;
                        CurrentContractPositionRow.StatusID = 0;
                    }
                    else
                        CurrentContractPositionRow = (ContractDataSet.ContractPositionRow)drFoundContractPosition[0];
                    // Taken before any value is set. A new row is still Detached here, so a new
                    // position is never set back to Unchanged at the end.
                    DataRowState positionState = CurrentContractPositionRow.RowState;

                    // These three fields are set before the snapshot below, so they alone never
                    // count as a difference.
                    CurrentContractPositionRow.UpdateUser = "test";
                    CurrentContractPositionRow.UpdateFunction = "ContractBM.FillContractDataSetWithHierarchyNodeConditions";
                    CurrentContractPositionRow.MaterialHierarchyNodeID = rowCurrent.MaterialHierarchyNodeID;

                    rowTemp = (ContractDataSet.ContractPositionRow)dsContract.ContractPosition.NewRow();
                    // The copy keeps the values before the node data is applied; it is compared
                    // with the updated row at the end of the loop.
                    rowTemp.ItemArray = CurrentContractPositionRow.ItemArray;  //dummy row damit man ein verglich machen kann


                    // A net price of zero is stored as DBNull, the same as a missing one.
                    if (drHN[strNetPrice] != null && drHN[strNetPrice] != DBNull.Value &&
                        Convert.ToDecimal(drHN[strNetPrice]) != 0)
                    {
                        CurrentContractPositionRow[strNetPrice] = Convert.ToDecimal(drHN[strNetPrice]);
                    }
                    else
                        CurrentContractPositionRow[strNetPrice] = DBNull.Value;

                    if (drHN["VolumeTarget"] != null && drHN["VolumeTarget"] != DBNull.Value)
                    {
                        CurrentContractPositionRow.VolumeTarget = rowCurrent.VolumeTarget;
                    }
                    else
                        CurrentContractPositionRow["VolumeTarget"] = DBNull.Value;

                    if (drHN["VolumeRequested"] != null && drHN["VolumeRequested"] != DBNull.Value)
                    {
                        CurrentContractPositionRow.VolumeRequested = rowCurrent.VolumeRequested;
                    }
                    else
                        CurrentContractPositionRow["VolumeRequested"] = DBNull.Value;

                    // RequestPositionID is filled only when the position is created; an existing
                    // position keeps its value.
                    if (isNewContractPosition)
                    {
                        if (drHN["RequestPositionID"] != null && drHN["RequestPositionID"] != DBNull.Value)
                        {
                            CurrentContractPositionRow.RequestPositionID = Convert.ToInt32(drHN["RequestPositionID"]);
                        }
                        else
                            CurrentContractPositionRow["RequestPositionID"] = DBNull.Value;

                        // The position is in the table, with its temporary ID, before link rows
                        // referring to that ID are added below.
                        dsContract.ContractPosition.AddContractPositionRow(CurrentContractPositionRow);
                    }



                    //----Condition

                    foreach (DataRow drConditionTypeRow in dtConditionType.Rows)
                    {
                        ContractDataSet.ConditionTypeRow rowConditionType =
                            (ContractDataSet.ConditionTypeRow)drConditionTypeRow;
                        string _PercentageColName = rowConditionType.Code + _Percentage;
                        string _AmountColName = rowConditionType.Code + _Amount;
                        decimal? amount = null;
                        decimal? percentage = null;

                        // A missing column value stays null here; null is how "not set" is told
                        // apart from a zero.
                        if (drHN[_PercentageColName] != null && drHN[_PercentageColName] != DBNull.Value)
                            percentage = Convert.ToDecimal(drHN[_PercentageColName]);

                        if (drHN[_AmountColName] != null && drHN[_AmountColName] != DBNull.Value)
                            amount = Convert.ToDecimal(drHN[_AmountColName]);


                        var foundPositionCondition = from r in dsContract.ContractPosition_rl_ConditionType
                                                     where r.RowState != DataRowState.Deleted &&
                                                     r.ContractPositionID == CurrentContractPositionRow.ID &&
                                                     r.ConditionTypeID == rowConditionType.ID
                                                     select r;

                        ContractDataSet.ContractPosition_rl_ConditionTypeRow rowPositionCondition = null;

                        // Only exactly one match is used as the existing link; with no match the
                        // variable stays null.
                        if (foundPositionCondition.Count() == 1)
                            rowPositionCondition = foundPositionCondition.First();

                        if (percentage != null || amount != null)
                        {
                            bool addCheck = false;
                            if (foundPositionCondition.Count() == 0)
                            {
                                addCheck = true;
                                rowPositionCondition =
                                    (ContractDataSet.ContractPosition_rl_ConditionTypeRow)dsContract.ContractPosition_rl_ConditionType.NewRow();
                            }

                            // Detached for a freshly created link, which fails the Unchanged check
                            // below and so marks the position dirty.
                            DataRowState conditionState = rowPositionCondition.RowState;
                            rowPositionCondition.ContractPositionID = CurrentContractPositionRow.ID;
                            rowPositionCondition.ConditionTypeID = rowConditionType.ID;
                            rowPositionCondition.CascadingTrue = true;
                            rowPositionCondition.CombinePercentage = false;
                            rowPositionCondition.UpdateFunction = "ContractBM.FillContractDataSetWithHierarchyNodeConditions";
                            rowPositionCondition.UpdateUser = "test";


                            ContractDataSet.ContractPosition_rl_ConditionTypeRow rowTemp2 = (ContractDataSet.ContractPosition_rl_ConditionTypeRow)dsContract.ContractPosition_rl_ConditionType.NewRow();
                            // Snapshot after the fixed fields are set, so only Percentage and
                            // Amount can make the two rows differ.
                            rowTemp2.ItemArray = rowPositionCondition.ItemArray;  //dummy row damit man ein verglich machen kann

                            // A missing value is stored as 0: a percentage of 5 with no amount
                            // gives Percentage 5 and Amount 0.
                            rowPositionCondition.Percentage = percentage ?? 0;
                            rowPositionCondition.Amount = amount ?? 0;

                            //überprüfung ob rows identisch sind; only a link without pending changes is set back
                            if (conditionState == DataRowState.Unchanged && DataRowComparer.Default.Equals(rowTemp2, rowPositionCondition))
                            {
                                rowPositionCondition.AcceptChanges();
                            }
                            else
                                isDirty = true;

                            // The new link row is added after the comparison, so it is still Added.
                            if (addCheck)
                            {
                                dsContract.ContractPosition_rl_ConditionType.AddContractPosition_rl_ConditionTypeRow(rowPositionCondition);
                            }
                        }
                        else
                        {
                            // With neither value set, an existing link is deleted; this does not
                            // set isDirty.
                            if (rowPositionCondition != null)
                                rowPositionCondition.Delete();
                        }
                    }

                    //Alle Daten auf unchange setzen (Differenzerkennung)
                    // Only a position without pending changes from before this run is set back.
                    if (DataRowComparer.Default.Equals(rowTemp, CurrentContractPositionRow) &&
                        !isDirty && positionState == DataRowState.Unchanged)
                    {
                        // Affects only the position row; the states of its link rows were settled
                        // in the loop above.
                        CurrentContractPositionRow.AcceptChanges();
                    }
                }
            }
        }
    }
}
