/*
 * Loads a material hierarchy from MaterialHierarchy.xml under the application root, keeps it in
 * session and shows it in a RadGrid with a master table and three nested detail levels, all rows
 * in edit mode. For every condition type it adds a Percentage and an Amount column to both the
 * session table and each grid level. On the first request, SetMaterialHierarchyByContract resets
 * the grid, stores its parameters in session, loads the table, lets MaterialHierarchyBM fill it
 * from the contract, and computes per-node counts into a session dictionary. The grid then binds
 * top-level rows in NeedDataSource and child rows by parent code in DetailTableDataBind.
 * Expand/collapse, paging and the Save button read the edit textboxes back into the session table
 * through SaveGridValues; Save then copies the conditions into the contract dataset through
 * ContractBM.
 */
using System;
using System.Drawing;
using System.Data;
using System.Security;
using System.Security.Permissions;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Web;
using System.Web.Caching;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;

using BL.BusinessManager;

namespace WebApplication1
{
    public partial class Test : System.Web.UI.Page
    {
        /// <summary>
        /// Business managers are created anew with each page instance, so any state they hold lasts
        /// only for one request; everything that must survive a postback is kept in Session.
        /// </summary>
        BL.BusinessManager.MaterialHierarchyBM _bmMaterialHierarchy = new BL.BusinessManager.MaterialHierarchyBM();
        BL.BusinessManager.ContractBM _bmContract = new BL.BusinessManager.ContractBM();

        /// <summary>
        /// Set by RadGridHierarchy_ItemCommand for an ExpandCollapse command and read later in
        /// RadGridHierarchy_PreRender; it is reset to null when the item already reports Expanded
        /// at command time, so PreRender only acts on an item it finds expanded.
        /// </summary>
        GridDataItem _expandedItem;
        /// <summary>
        /// True from Initial until RadGridHierarchy_Collapse runs over at least one item; while it
        /// is true, every DataBound event collapses the whole grid.
        /// </summary>
        private bool FirstRun;
        private DateTime dtPageLifecycleRuntime;

        /// <summary>
        /// Suffixes appended to a condition type Code to name both the DataTable column and the
        /// grid column UniqueName, e.g. code "X" gives "X_Percentage" and "X_Amount".
        /// </summary>
        static string STRPercentage = "_Percentage";
        static string STRAmount = "_Amount";
        /// <summary>
        /// Background for hierarchy-node rows, i.e. rows whose Material_MARA_ID key is empty.
        /// </summary>
        static System.Drawing.Color _COLORHeader = System.Drawing.Color.FromArgb(255, 241, 227, 221);

        #region properties

        /// <summary>
        /// Session-backed validity start; when nothing is stored, a fixed default date is returned,
        /// and Convert.ToDateTime accepts a DateTime or a convertible string from the session.
        /// </summary>
        private DateTime _ValidFrom
        {
            get
            {
                if (Session["ContractHierarchy_ValidFrom"] != null)
                    return Convert.ToDateTime(Session["ContractHierarchy_ValidFrom"]);
                else
                    return new DateTime(2013, 1, 1);
            }
            set { Session["ContractHierarchy_ValidFrom"] = value; }
        }

        private DateTime _ValidTo
        {
            get
            {
                if (Session["ContractHierarchy_ValidTo"] != null)
                    return Convert.ToDateTime(Session["ContractHierarchy_ValidTo"]);
                else
                    return new DateTime(2013, 12, 31);
            }
            set { Session["ContractHierarchy_ValidTo"] = value; }
        }

        /// <summary>
        /// The getter unboxes with (int), so the session value must be a boxed int; unset returns
        /// the same 8 that Page_Load passes in.
        /// </summary>
        private int _CountryID
        {
            get
            {
                if (Session["ContractHierarchy_CountryID"] != null)
                    return (int)Session["ContractHierarchy_CountryID"];
                else
                    return 8;
            }
            set { Session["ContractHierarchy_CountryID"] = value; }
        }

        /// <summary>
        /// Falls back to 3, matching the value Page_Load passes; like _CountryID, the stored value
        /// must be a boxed int.
        /// </summary>
        private int _HierarchyTypeID
        {
            get
            {
                if (Session["ContractHierarchy_HierarchyNodeID"] != null)
                    return (int)Session["ContractHierarchy_HierarchyNodeID"];
                else
                    return 3;
            }
            set { Session["ContractHierarchy_HierarchyNodeID"] = value; }
        }

        ContractDataSet _dsContract;
        /// <summary>
        /// Lazily resolves the contract dataset once per request and caches it in _dsContract, so
        /// later reads in the same request return the same object.
        /// </summary>
        private ContractDataSet dsContract
        {
            get
            {
                if (_dsContract == null)
                {
                    if (Session["ContractDataSet"] != null)
                    {
                        DataSet ds = (DataSet)Session["ContractDataSet"];
                        // A session entry of some other DataSet type is ignored and replaced by an
                        // empty ContractDataSet that is not written back to session.
                        if (ds is ContractDataSet)
                        {
                            _dsContract = (ContractDataSet)ds;
                        }
                        else
                            _dsContract = new ContractDataSet();
                    }
                    else
                    {
                        // With no session entry, the dataset is read from contract.xml and stored,
                        // so later postbacks reuse it instead of rereading the file.
                        _dsContract = new ContractDataSet();
                        // The file name is appended directly to the mapped application path, so
                        // that path must end in a directory separator for the file to be found.
                        string strPathData = System.Web.HttpContext.Current.Request.MapPath(System.Web.HttpContext.Current.Request.ApplicationPath);
                        _dsContract.ReadXml(strPathData + "contract.xml");
                        Session["ContractDataSet"] = _dsContract;
                    }
                }

                return _dsContract;
            }
            // Keeps the request cache and the session entry pointing at the same dataset.
            set
            {
                _dsContract = value;
                Session["ContractDataSet"] = value;
            }
        }

        #endregion

        /// <summary>
        /// Only the first GET builds the hierarchy; postbacks rely entirely on the tables and
        /// dictionary already in Session.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            dtPageLifecycleRuntime = DateTime.Now;

            // Runs on every request, before the first-load setup, and may itself read
            // conditiontabledataset.xml if the condition table is not yet in session.
            SetGridWidth();

            if (!Page.IsPostBack)
            {
                // Passes false for ShowOnlyContractNodes and the same country, type and validity
                // values that the properties return as fallbacks.
                SetMaterialHierarchyByContract(dsContract, false, 8, 3, GetConditionTypeDataTable(), new DateTime(2013, 1, 1), new DateTime(2013, 12, 31));
            }
        }

        public override void RenderControl(HtmlTextWriter writer)
        {
            base.RenderControl(writer);
        }

        /// <summary>
        /// Resets the grid for a fresh load: FirstRun is set before DataBind, so the DataBound
        /// event raised by that bind collapses any items.
        /// </summary>
        private void Initial()
        {
            this.FirstRun = true;

            MaterialHierarchyDataSet.MaterialHierarchyDataTable dtMaterialHierarcy = new MaterialHierarchyDataSet.MaterialHierarchyDataTable();
            Session["MaterialHierarchyDataTable"] = dtMaterialHierarcy;
            // Fires NeedDataSource, which binds the top-level rows of whatever hierarchy table is
            // then in session, or of MaterialHierarchy.xml if none is stored.
            RadGridHierarchy.DataBind();
        }

        /// <summary>
        /// Writes the grid's edited values into the session table first and only then hands that
        /// whole table to ContractBM, so the contract receives the latest textbox values; nothing
        /// happens when no condition type table is available.
        /// </summary>
        public void SaveMaterialHierarchyConditionsToContract(ContractDataSet dsContract)
        {
            if (GetConditionTypeDataTable() != null)
            {
                SaveGridValues();
                _bmContract.FillContractDataSetWithHierarchyNodeConditions(dsContract, GetConditionTypeDataTable(), GetMaterialHierarchyDataTableFiltered("", false));
            }
        }

        /// <summary>
        /// Saves into the dataset returned by dsContract, i.e. the one held in Session or freshly
        /// read from contract.xml.
        /// </summary>
        protected void ButtonSave_Click(object sender, EventArgs e)
        {
            SaveMaterialHierarchyConditionsToContract(dsContract);
        }

        /// <summary>
        /// The order matters: Initial resets, the parameters and condition types go to session
        /// before anything reads them, the table is reloaded, condition columns are added, and the
        /// business manager fills it before counts are computed and the grid is rebound.
        /// </summary>
        public void SetMaterialHierarchyByContract(ContractDataSet dsContract, bool ShowOnlyContractNodes, int CountryID, int HierarchyTypeID, ContractDataSet.ConditionTypeDataTable dtConditionType, DateTime ValidFrom, DateTime ValidTo)
        {
            // FirstRun is set here, so the DataBound raised by the Rebind at the end collapses all
            // rows.
            Initial();
            _CountryID = CountryID;
            _HierarchyTypeID = HierarchyTypeID;
            _ValidFrom = ValidFrom;
            _ValidTo = ValidTo;
            Session["ContractHierarchy_ConditionTableDataSet"] = dtConditionType;
            // initial = true discards any table already in session and reloads
            // MaterialHierarchy.xml, which also stores the fresh table under
            // ContractHierarchy_DataSet.
            DataTable dtMaterialHierarchy = GetMaterialHierarchyDataTableFiltered("",true);

            // Adds the condition columns to that session table, so they exist before the business
            // manager receives dtMaterialHierarchy.
            GenerateConditionFields4Grid();
        
            _bmMaterialHierarchy.GetMaterialHierarchy4Contract(dsContract, dtMaterialHierarchy, GetConditionTypeDataTable(), ShowOnlyContractNodes);
            SaveMaterialHierarchyDataTableToSession(dtMaterialHierarchy);
            
            // Reads the table back from session, so it must come after
            // SaveMaterialHierarchyDataTableToSession.
            FillDeeperNodeInformation();
            RadGridHierarchy.Rebind();
        }

        /// <summary>
        /// Returns the condition types from session, loading conditiontabledataset.xml on first
        /// use; if storing the table throws, the session entry stays empty and null is returned,
        /// which SetGridWidth, SaveMaterialHierarchyConditionsToContract and ItemCreated test for.
        /// </summary>
        private ContractDataSet.ConditionTypeDataTable GetConditionTypeDataTable()
        {
            if (Session["ContractHierarchy_ConditionTableDataSet"] != null)
            {
                return (ContractDataSet.ConditionTypeDataTable)Session["ContractHierarchy_ConditionTableDataSet"];
            }
            else
            {
                ContractDataSet ds = new ContractDataSet();
                // Turned off so that rows breaking the typed dataset's key or relation constraints
                // still load instead of making ReadXml throw.
                ds.EnforceConstraints = false;

                string strPathData = System.Web.HttpContext.Current.Request.MapPath(System.Web.HttpContext.Current.Request.ApplicationPath);
                ds.ReadXml(strPathData + "conditiontabledataset.xml");

                try
                {
                    Session["ContractHierarchy_ConditionTableDataSet"] = ds.ConditionType;
                    
                }
                catch (Exception)
                {
                }

                return (ContractDataSet.ConditionTypeDataTable)Session["ContractHierarchy_ConditionTableDataSet"];
            }
        }

        /// <summary>
        /// Adds a right-aligned 50-pixel bound column unless a column with the same UniqueName
        /// already exists, so repeated calls are harmless.
        /// </summary>
        private void AddColumn(GridTableView GridTableViewCurrentLevel, string HeaderText, string DataField, int MaxLength)
        {
            if (GridTableViewCurrentLevel.Columns.FindByUniqueNameSafe(DataField) == null)
            {
                GridBoundColumn gridBoundColumn = new Telerik.Web.UI.GridBoundColumn();
                // The column is added to the collection first and configured afterwards.
                GridTableViewCurrentLevel.Columns.Add(gridBoundColumn);
                gridBoundColumn.HeaderText = HeaderText;

                gridBoundColumn.HeaderStyle.HorizontalAlign = HorizontalAlign.Right;
                // The 50-pixel width is the per-column figure SetGridWidth uses to size the grid.
                gridBoundColumn.HeaderStyle.Width = Unit.Pixel(50);
                gridBoundColumn.ItemStyle.HorizontalAlign = HorizontalAlign.Right;

                gridBoundColumn.DataField = DataField;
                gridBoundColumn.UniqueName = DataField;
                gridBoundColumn.MaxLength = MaxLength;
            }
        }

        /// <summary>
        /// Removes the column with this UniqueName if present; a missing column is a no-op.
        /// </summary>
        private void RemoveColumn(GridTableView GridTableViewCurrentLevel, string DataField)
        {
            GridColumn dc = GridTableViewCurrentLevel.Columns.FindByUniqueNameSafe(DataField);
            if (dc != null)
            {
                GridTableViewCurrentLevel.Columns.Remove(dc);
            }
        }

        /// <summary>
        /// Removes both condition columns of each condition type from all four grid levels, leaving
        /// the session DataTable columns in place, then collapses every row.
        /// </summary>
        public void DeleteConditionFieldsfromGrid()
        {
            ContractDataSet.ConditionTypeDataTable conditiontype = GetConditionTypeDataTable();

            foreach (ContractDataSet.ConditionTypeRow row in conditiontype.Rows)
            {
                string tmpcolumnnamePercentage = row.Code + STRPercentage;
                string tmpcolumnnameAmount = row.Code + STRAmount;

                // "ROOT" Ebene
                RemoveColumn(RadGridHierarchy.MasterTableView, tmpcolumnnamePercentage);
                RemoveColumn(RadGridHierarchy.MasterTableView, tmpcolumnnameAmount);
                // 1. Detail Level
                GridTableView GridTableViewCurrentLevel = RadGridHierarchy.MasterTableView.DetailTables[0];
                RemoveColumn(GridTableViewCurrentLevel, tmpcolumnnamePercentage);
                RemoveColumn(GridTableViewCurrentLevel, tmpcolumnnameAmount);
                // 2. Detail Level
                GridTableView GridTableViewCurrentLevel1 = RadGridHierarchy.MasterTableView.DetailTables[0].DetailTables[0];
                RemoveColumn(GridTableViewCurrentLevel1, tmpcolumnnamePercentage);
                RemoveColumn(GridTableViewCurrentLevel1, tmpcolumnnameAmount);
                // 3. Detail Level
                GridTableView GridTableViewCurrentLevel2 = RadGridHierarchy.MasterTableView.DetailTables[0].DetailTables[0].DetailTables[0];
                RemoveColumn(GridTableViewCurrentLevel2, tmpcolumnnamePercentage);
                RemoveColumn(GridTableViewCurrentLevel2, tmpcolumnnameAmount);
            }

            // Collapsing also clears FirstRun when the grid has items.
            RadGridHierarchy_Collapse();
        }

        /// <summary>
        /// Adds the "&lt;Code&gt;_Percentage" and "&lt;Code&gt;_Amount" columns of every condition type to the
        /// hierarchy table in session and to all four grid levels, the mirror of
        /// DeleteConditionFieldsfromGrid.
        /// </summary>
        private void GenerateConditionFields4Grid()
        {
            // DataColumnCollection.Add throws DuplicateNameException for an existing name, so this
            // must run only on a freshly loaded table, as SetMaterialHierarchyByContract ensures
            // with initial = true; the grid side is protected by AddColumn's check.
            DataTable dtMaterialHierarchy = GetMaterialHierarchyDataTableFiltered("", false);

            foreach (ContractDataSet.ConditionTypeRow row in GetConditionTypeDataTable().Rows)
            {
                string tmpcolumnnamePercentage = row.Code + STRPercentage;
                string tmpcolumnnameAmount = row.Code + STRAmount;

                // Columns are decimal, which is what SetProductData stores after parsing the
                // textbox text.
                dtMaterialHierarchy.Columns.Add(tmpcolumnnamePercentage, typeof(decimal));
                dtMaterialHierarchy.Columns.Add(tmpcolumnnameAmount, typeof(decimal));

                // "ROOT" Ebene and the three detail levels below it
                GridTableView GridTableViewCurrentLevel = RadGridHierarchy.MasterTableView;
                // Visits the master table and three detail levels; descending only while level < 3
                // avoids a DetailTables[0] lookup below the deepest level.
                for (int level = 0; level < 4; level++)
                {
                    AddColumn(GridTableViewCurrentLevel, row.Code + " %", tmpcolumnnamePercentage, 10);
                    AddColumn(GridTableViewCurrentLevel, row.Code + " Amount", tmpcolumnnameAmount, 10);
                    if (level < 3)
                        GridTableViewCurrentLevel = GridTableViewCurrentLevel.DetailTables[0];
                }
            }
        }

        /// <summary>
        /// Forwards to the three-argument overload with the ID that ContractBM reads from the
        /// current contract dataset.
        /// </summary>
        private DataTable GetMaterialHierarchyDataTableFiltered(string ParentCode, bool initial)
        {
            return GetMaterialHierarchyDataTableFiltered(ParentCode, initial, BL.BusinessManager.ContractBM.getContractID(dsContract));
        }

        /// <summary>
        /// Returns the whole hierarchy table for an empty ParentCode, or the business manager's
        /// filtered rows for a given parent code such as "ROOT" for the top level.
        /// </summary>
        private DataTable GetMaterialHierarchyDataTableFiltered(string ParentCode, bool initial, int ContractID)
        {
            MaterialHierarchyDataSet ds;
            MaterialHierarchyDataSet.MaterialHierarchyDataTable dtMaterialHierarchy = new MaterialHierarchyDataSet.MaterialHierarchyDataTable();

            // The file is read when a reload is forced or nothing is in session yet; the rows are
            // merged into a new typed table, which is then stored so later calls reuse it.
            if (initial || Session["ContractHierarchy_DataSet"] == null)
            {
                ds = new MaterialHierarchyDataSet();
                
                string strPathData = System.Web.HttpContext.Current.Request.MapPath(System.Web.HttpContext.Current.Request.ApplicationPath);
                ds.ReadXml(strPathData + "MaterialHierarchy.xml");

                dtMaterialHierarchy.Merge(ds.MaterialHierarchy);

                SaveMaterialHierarchyDataTableToSession(dtMaterialHierarchy);

            }
            else
                dtMaterialHierarchy = (MaterialHierarchyDataSet.MaterialHierarchyDataTable)Session["ContractHierarchy_DataSet"];

            // Callers that need to change the stored rows pass "" to get the session table itself;
            // a parent code yields the filtered result for that parent.
            if (ParentCode != "")
                return _bmMaterialHierarchy.GetMaterialHierarchyDataTableFiltered(dtMaterialHierarchy, ParentCode);
            else
                return dtMaterialHierarchy;
        }

        /// <summary>
        /// Kept in session, so each user has a dictionary of their own. FillDeeperNodeInformation
        /// replaces it as a whole.
        /// </summary>
        public Dictionary<string, DeeperNodeInformationClass> dictDeeperNodeInformation
        {
            get { return (Dictionary<string, DeeperNodeInformationClass>)Session["ContractHierarchy_DeeperNodeInformation"] ?? new Dictionary<string, DeeperNodeInformationClass>(); }
            set { Session["ContractHierarchy_DeeperNodeInformation"] = value; }
        }

        /// <summary>
        /// Aggregate for one node over all rows below it: Count of descendants, ActiveCount of
        /// those carrying a value, and two flags ORed up from every level.
        /// </summary>
        public struct DeeperNodeInformation
        {
            public int Count;
            public int ActiveCount;
            public bool HasRejectedSubValues;
            public bool HasNetPriceBelowLimitValues;
        }

        /// <summary>
        /// Class twin of DeeperNodeInformation used as the dictionary value; the constructor and
        /// GetDeeperNodeInformation copy the same four fields in each direction.
        /// </summary>
        public class DeeperNodeInformationClass
        {
            public int Count;
            public int ActiveCount;
            public bool HasRejectedSubValues;
            public bool HasNetPriceBelowLimitValues;

            public DeeperNodeInformationClass(DeeperNodeInformation Node)
            {
                this.Count = Node.Count;
                this.ActiveCount = Node.ActiveCount;
                this.HasRejectedSubValues = Node.HasRejectedSubValues;
                this.HasNetPriceBelowLimitValues = Node.HasNetPriceBelowLimitValues;
            }

            public DeeperNodeInformation GetDeeperNodeInformation()
            {
                DeeperNodeInformation DeeperNode;
                DeeperNode.Count = Count;
                DeeperNode.ActiveCount = ActiveCount;
                DeeperNode.HasRejectedSubValues = HasRejectedSubValues;
                DeeperNode.HasNetPriceBelowLimitValues = HasNetPriceBelowLimitValues;
                return DeeperNode;
            }
        }

        /// <summary>
        /// Rebuilds the per-node aggregates for the whole tree, starting from the children of
        /// "ROOT"; each visited code gets an entry, "ROOT" itself does not.
        /// </summary>
        private void FillDeeperNodeInformation()
        {
            // Must be assigned first: with no dictionary in session the getter returns a new one
            // that is not stored, so the Adds in GetActiveConditions would be lost.
            dictDeeperNodeInformation = new Dictionary<string, DeeperNodeInformationClass>();

            // Each top-level code starts a recursive walk; the return values are not needed here
            // because GetActiveConditions stores every result in the dictionary.
            DataTable dtMaterialHierarchy = GetMaterialHierarchyDataTableFiltered("ROOT", false);
            foreach (DataRow rowMaterialHierarchy in dtMaterialHierarchy.Rows)
                GetActiveConditions(rowMaterialHierarchy["MaterialHierarchyNodeCode"].ToString());
        }

        /// <summary>
        /// Returns the stored aggregate for a code, or a zero/false struct when the code has no
        /// entry, e.g. a node added after the last rebuild.
        /// </summary>
        private DeeperNodeInformation GetActiveConditionsFromDict(string CurrentCode)
        {
            DeeperNodeInformation DeeperNode = new DeeperNodeInformation();

            if (dictDeeperNodeInformation.ContainsKey(CurrentCode))
            {
                DeeperNode = dictDeeperNodeInformation[CurrentCode].GetDeeperNodeInformation();
            }
            return DeeperNode;
        }


        /// <summary>
        /// Recursively totals the subtree of CurrentCode and records the result under that code.
        /// Example: children A and B, B has a NetPrice, A has three children of which one has a
        /// value: A gives Count 3, ActiveCount 1, so CurrentCode gets Count 2 + 3 + 0 = 5 and
        /// ActiveCount 1 + 1 = 2.
        /// </summary>
        private DeeperNodeInformation GetActiveConditions(string CurrentCode)
        {
            DeeperNodeInformation DeeperNode = new DeeperNodeInformation();

            DataTable dtMaterialHierarchy = GetMaterialHierarchyDataTableFiltered(CurrentCode, false);
            ContractDataSet.ConditionTypeDataTable conditiontype = GetConditionTypeDataTable();

            DeeperNode.ActiveCount = 0;
            DeeperNode.Count = 0;
            DeeperNode.HasRejectedSubValues = false;
            DeeperNode.HasNetPriceBelowLimitValues = false;
            // Starts from the number of direct children; each child's own subtree count is added
            // in the loop.
            DeeperNode.Count = dtMaterialHierarchy.Rows.Count;
            // An empty child list ends the recursion with Count 0 and ActiveCount 0.
            foreach (DataRow rowMaterialHierarchy in dtMaterialHierarchy.Rows)
            {
                foreach (ContractDataSet.ConditionTypeRow row in conditiontype.Rows)
                {
                    string tmpcolumnnamePercentage = row.Code + STRPercentage;
                    string tmpcolumnnameAmount = row.Code + STRAmount;

                    string tmpcolumnnameNetPrice = "NetPrice";

                    // A row counts as active when NetPrice or either column of any condition type
                    // is non-null; the break keeps a row from being counted more than once.
                    if (rowMaterialHierarchy[tmpcolumnnameNetPrice] != System.DBNull.Value ||
                          rowMaterialHierarchy[tmpcolumnnameAmount] != System.DBNull.Value ||
                          rowMaterialHierarchy[tmpcolumnnamePercentage] != System.DBNull.Value)
                    {
                        DeeperNode.ActiveCount = DeeperNode.ActiveCount + 1;
                        break;
                    }
                }

                // Convert.ToInt32 throws on DBNull, so every row must carry a
                // ContractPositionState.
                if (Convert.ToInt32(rowMaterialHierarchy["ContractPositionState"]) == (int)ContractPositionStateEnum.Rejected)
                {
                    DeeperNode.HasRejectedSubValues = true;
                }
                // The unboxing cast requires NetPriceBelowLimit to hold a bool in every row;
                // DBNull throws.
                if ((bool)rowMaterialHierarchy["NetPriceBelowLimit"])
                {
                    DeeperNode.HasNetPriceBelowLimitValues = true;
                }

                // Recursion depth equals the depth of the hierarchy below CurrentCode.
                DeeperNodeInformation DeeperNodeChild = GetActiveConditions(rowMaterialHierarchy["MaterialHierarchyNodeCode"].ToString());
                DeeperNode.Count = DeeperNode.Count + DeeperNodeChild.Count;
                DeeperNode.ActiveCount = DeeperNode.ActiveCount + DeeperNodeChild.ActiveCount;
                DeeperNode.HasRejectedSubValues = DeeperNode.HasRejectedSubValues || DeeperNodeChild.HasRejectedSubValues;
                DeeperNode.HasNetPriceBelowLimitValues = DeeperNode.HasNetPriceBelowLimitValues || DeeperNodeChild.HasNetPriceBelowLimitValues;
            }

            // Dictionary.Add throws ArgumentException for a code already present, so each node
            // code must occur only once in the tree.
            dictDeeperNodeInformation.Add(CurrentCode, new DeeperNodeInformationClass(DeeperNode));
            return DeeperNode;
        }

        /// <summary>
        /// Copies one edited grid row back into the hierarchy table row with the same
        /// MaterialHierarchyNodeID; empty text is stored as DBNull, other text is parsed as
        /// decimal.
        /// </summary>
        private void SetProductData(GridDataItem item, ref DataTable dtMaterialHierarchy)
        {
            // Only items with saved old values, i.e. items that were in edit mode, are read back;
            // others are skipped.
            if (item.SavedOldValues.Count > 0)
            {
                if (item.GetDataKeyValue("MaterialHierarchyNodeID") != null)
                {
                    // The filter string is built by concatenating the key value, which works for
                    // numeric IDs.
                    DataRow[] foundrows = dtMaterialHierarchy.Select("MaterialHierarchyNodeID = " + item.GetDataKeyValue("MaterialHierarchyNodeID"));
                    foreach (DataRow rowMaterialHierarchy in foundrows)
                    {
                        ContractDataSet.ConditionTypeDataTable conditiontype = GetConditionTypeDataTable();

                        string tmpColumnName = "NetPrice";
                        // NetPrice, VolumeTarget and VolumeRequested are written only when the
                        // NetPrice cell holds an edit TextBox; the two volume cells are then
                        // assumed to hold one too.
                        if (item[tmpColumnName].Controls.Count > 0 && item[tmpColumnName].Controls[0] is TextBox)
                        {
                            string tmpNetPrice = ((TextBox)item[tmpColumnName].Controls[0]).Text;
                            // Both "" and "0" clear NetPrice to DBNull, whereas the volume fields
                            // below only treat "" as empty, so a volume of "0" is stored as 0.
                            if (tmpNetPrice != "" && tmpNetPrice != "0")
                            { rowMaterialHierarchy[tmpColumnName] = Convert.ToDecimal(tmpNetPrice, new CultureInfo("en")); }
                            else
                                rowMaterialHierarchy[tmpColumnName] = System.DBNull.Value;

                            // Parsing with the "en" culture expects a dot as decimal separator,
                            // e.g. "12.5" gives 12.5; text that is not numeric throws
                            // FormatException.
                            string tmpVolumeTarget = ((TextBox)item["VolumeTarget"].Controls[0]).Text;
                            if (tmpVolumeTarget != "")
                            { rowMaterialHierarchy["VolumeTarget"] = Convert.ToDecimal(tmpVolumeTarget, new CultureInfo("en")); }
                            else
                                rowMaterialHierarchy["VolumeTarget"] = System.DBNull.Value;

                            string tmpVolumeRequested = ((TextBox)item["VolumeRequested"].Controls[0]).Text;
                            if (tmpVolumeRequested != "")
                            { rowMaterialHierarchy["VolumeRequested"] = Convert.ToDecimal(tmpVolumeRequested, new CultureInfo("en")); }
                            else
                                rowMaterialHierarchy["VolumeRequested"] = System.DBNull.Value;
                        }

                        foreach (ContractDataSet.ConditionTypeRow row in conditiontype.Rows)
                        {
                            string tmpcolumnnamePercentage = row.Code + STRPercentage;
                            string tmpcolumnnameAmount = row.Code + STRAmount;

                            // Both columns of a condition type are written only when its Amount
                            // cell holds an edit TextBox; the Percentage cell is then assumed to
                            // hold one too.
                            if (item[tmpcolumnnameAmount].Controls.Count > 0 && item[tmpcolumnnameAmount].Controls[0] is TextBox)
                            {
                                string tmpAmount = ((TextBox)item[tmpcolumnnameAmount].Controls[0]).Text;
                                if (tmpAmount != "")
                                { rowMaterialHierarchy[tmpcolumnnameAmount] = Convert.ToDecimal(tmpAmount, new CultureInfo("en")); }
                                else
                                    rowMaterialHierarchy[tmpcolumnnameAmount] = System.DBNull.Value;

                                string tmpPercentage = ((TextBox)item[tmpcolumnnamePercentage].Controls[0]).Text;
                                if (tmpPercentage != "")
                                { rowMaterialHierarchy[tmpcolumnnamePercentage] = Convert.ToDecimal(tmpPercentage, new CultureInfo("en")); }
                                else
                                    rowMaterialHierarchy[tmpcolumnnamePercentage] = System.DBNull.Value;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies every edited textbox at all four levels into the session hierarchy table, then
        /// rebuilds the per-node aggregates so the counts reflect the edits.
        /// </summary>
        private void SaveGridValues()
        {
            DataTable dtMaterialHierarchy = GetMaterialHierarchyDataTableFiltered("", false);

            // Only the items on the current page of the master table are walked.
            for (int k = 0; k < RadGridHierarchy.MasterTableView.Items.Count; k++)
            {

                // Each level assumes its item has a ChildItem with at least one nested table view;
                // within a branch the deepest items are written first, then their parents.
                foreach (GridDataItem ChildItem in RadGridHierarchy.MasterTableView.Items[k].ChildItem.NestedTableViews[0].Items)
                {
                    foreach (GridDataItem InnerChildItem in ChildItem.ChildItem.NestedTableViews[0].Items)
                    {
                        foreach (GridDataItem InnerInnerChildItem in InnerChildItem.ChildItem.NestedTableViews[0].Items)
                        {
                            SetProductData(InnerInnerChildItem, ref dtMaterialHierarchy);
                        }
                        SetProductData(InnerChildItem, ref dtMaterialHierarchy);

                    }
                    SetProductData(ChildItem, ref dtMaterialHierarchy);
                }
                SetProductData(RadGridHierarchy.MasterTableView.Items[k], ref dtMaterialHierarchy);
            }
            // Stores the same table returned by the lookup at the start of the method.
            SaveMaterialHierarchyDataTableToSession(dtMaterialHierarchy);
            // Runs after the save because it reads the updated table from session.
            FillDeeperNodeInformation();
        }

        public void SaveMaterialHierarchyDataTableToSession(DataTable dtMaterialHierarchy)
        {
            Session["ContractHierarchy_DataSet"] = dtMaterialHierarchy;
        }

        /// <summary>
        /// Sizes the grid from the number of condition types; with no condition table the width is
        /// left unchanged.
        /// </summary>
        public void SetGridWidth()
        {
            if (GetConditionTypeDataTable() != null)
            {
                int countconditiontype = GetConditionTypeDataTable().Rows.Count;
                // Example: 3 condition types give 3 * 50 * 4 + 300 + 150 = 1050; the int converts
                // to a pixel Unit, and 300 matches the Node textbox width set in ItemCreated.
                RadGridHierarchy.Width = (countconditiontype * 50 * 4) + 300 + 150;
            }
        }

        /// <summary>
        /// Binds only the master table; detail tables get their rows in
        /// RadGridHierarchy_DetailTableDataBind.
        /// </summary>
        protected void RadGridHierarchy_NeedDataSource(object sender, GridNeedDataSourceEventArgs e)
        {
            if (!e.IsFromDetailTable)
            {
                RadGridHierarchy.DataSource= GetMaterialHierarchyDataTableFiltered("ROOT", false);
            }
        }

        /// <summary>
        /// Supplies the children of the parent row being expanded.
        /// </summary>
        protected void RadGridHierarchy_DetailTableDataBind(object sender, Telerik.Web.UI.GridDetailTableDataBindEventArgs e)
        {
            // Requires MaterialHierarchyNodeCode among the parent table's DataKeyNames, otherwise
            // the lookup returns null and ToString throws.
            string parentCode = e.DetailTableView.ParentItem.GetDataKeyValue("MaterialHierarchyNodeCode").ToString();
            e.DetailTableView.DataSource = GetMaterialHierarchyDataTableFiltered(parentCode, false);
        }

        /// <summary>
        /// Just before rendering, puts the children of a just-expanded item into edit mode and adds
        /// every master item to EditIndexes, then rebinds so all rows render as editable.
        /// </summary>
        protected void RadGridHierarchy_PreRender(object sender, System.EventArgs e)
        {
            // _expandedItem is set only by an ExpandCollapse command in the same request.
            if (_expandedItem != null && _expandedItem.Expanded)
            {
                if (_expandedItem.HasChildItems)
                {
                    foreach (GridTableView nestedTableView in _expandedItem.ChildItem.NestedTableViews)
                    {
                        foreach (GridDataItem item in nestedTableView.Items)
                        {
                            item.Edit = true;
                        }
                        nestedTableView.Rebind();
                    }
                }
            }

            //Edit All
            for (int k = 0; k < RadGridHierarchy.MasterTableView.Items.Count; k++)
            {
                RadGridHierarchy.EditIndexes.Add(new int[] { k });
                RadGridHierarchy.EditIndexes.Add(new int[] { RadGridHierarchy.MasterTableView.Items[k].ItemIndex });
            }

            // Rebind raises NeedDataSource again, so the grid is rebuilt from the session table
            // that SaveGridValues last updated.
            RadGridHierarchy.Rebind();
        }

        /// <summary>
        /// Saves the textboxes before expand/collapse and paging so the rebinding that follows
        /// shows the edited values from the session table.
        /// </summary>
        protected void RadGridHierarchy_ItemCommand(object sender, Telerik.Web.UI.GridCommandEventArgs e)
        {
            if (e.CommandName == "ExpandCollapse")
            {
                // Remembered for RadGridHierarchy_PreRender, which puts the item's children into
                // edit mode.
                _expandedItem = (GridDataItem)e.Item;

                SaveGridValues();

                // An item that already reports Expanded at command time is forgotten, so PreRender
                // does nothing for it.
                if (_expandedItem.Expanded)
                {
                    _expandedItem = null;
                }
            }
            else if (e.CommandName == "Page")
            {
                //called on paging

                SaveGridValues();
            }
        }



        /// <summary>
        /// Configures each edit-mode row as it is created: registers its numeric textboxes with the
        /// NumericBehavior1 setting, makes the Node textbox a read-only borderless label, and shows
        /// columns according to the row kind.
        /// </summary>
        protected void RadGridHierarchy_ItemCreated(object sender, GridItemEventArgs e)
        {
            if (e.Item is GridEditableItem && e.Item.IsInEditMode)
            {
                GridEditableItem item = e.Item as GridEditableItem;
                // The cast assumes NumericBehavior1 is a NumericTextBoxSetting in
                // RadInputManager1.
                NumericTextBoxSetting settings = (NumericTextBoxSetting)RadInputManager1.GetSettingByBehaviorID("NumericBehavior1");

                // Each TextBox added to TargetControls gets the numeric input behaviour on the
                // client.
                TextBox valueTextBox = (item["VolumeTarget"].Controls[0] as TextBox);
                if (valueTextBox != null) settings.TargetControls.Add(new TargetInput(valueTextBox.UniqueID, true));

                TextBox valueTextBox1 = (item["VolumeRequested"].Controls[0] as TextBox);
                if (valueTextBox1 != null) settings.TargetControls.Add(new TargetInput(valueTextBox1.UniqueID, true));

                ((TextBox)item["Node"].Controls[0]).Width = Unit.Pixel(300);
                ((TextBox)item["Node"].Controls[0]).ReadOnly = true;
                ((TextBox)item["Node"].Controls[0]).BackColor = Color.White;
                ((TextBox)item["Node"].Controls[0]).BorderStyle = BorderStyle.None;
                ((TextBox)item["Node"].Controls[0]).TabIndex = -1; //0 default

                // ToString would throw on a null key value; a DBNull key yields "", which marks
                // the row as a hierarchy node rather than a material.
                string tmpMRDR_ID = item.GetDataKeyValue("Material_MARA_ID").ToString();

                ((TextBox)item["Code"].Controls[0]).Width = Unit.Pixel(20);

                ((TextBox)item["MRDR"].Controls[0]).Width = Unit.Pixel(50);

                ((TextBox)item["SalesStatus"].Controls[0]).Width = Unit.Pixel(20);

                // Node rows hide Code, MRDR and SalesStatus; material rows hide CondCount and the
                // expand/collapse column.
                if (tmpMRDR_ID == "")
                {
                    ((TextBox)item["Code"].Controls[0]).Visible = false;
                    // Display is set on the column of the owning table view, so it applies to
                    // every row of that view, not only to this one.
                    item.OwnerTableView.GetColumn("Code").Display = false;
                    ((TextBox)item["MRDR"].Controls[0]).Visible = false;
                    item.OwnerTableView.GetColumn("MRDR").Display = false;
                    ((TextBox)item["SalesStatus"].Controls[0]).Visible = false;
                    item.OwnerTableView.GetColumn("SalesStatus").Display = false;
                }
                else
                {
                    ((Literal)item["CondCount"].Controls[0]).Visible = false;
                    item.OwnerTableView.GetColumn("CondCount").Display = false;
                    // Hides the expand column for the whole table view once a material row is
                    // created in it.
                    item.OwnerTableView.ExpandCollapseColumn.Visible = false;
                }

                // Each condition type's two textboxes are narrowed to 50 pixels and registered for
                // numeric input; both cells must hold a TextBox or the cast throws.
                ContractDataSet.ConditionTypeDataTable conditiontype = GetConditionTypeDataTable();
                if (conditiontype != null)
                {
                    for (int i = 0; i < conditiontype.Rows.Count; i++)
                    {
                        string tmpcolumnnamePercentage = conditiontype.Rows[i]["Code"] + STRPercentage;
                        string tmpcolumnnameAmount = conditiontype.Rows[i]["Code"] + STRAmount;

                        TextBox percentageTextBox = (TextBox)item[tmpcolumnnamePercentage].Controls[0];
                        TextBox amountTextBox = (TextBox)item[tmpcolumnnameAmount].Controls[0];

                        percentageTextBox.Width = Unit.Pixel(50);
                        settings.TargetControls.Add(new TargetInput(percentageTextBox.UniqueID, true));

                        amountTextBox.Width = Unit.Pixel(50);
                        settings.TargetControls.Add(new TargetInput(amountTextBox.UniqueID, true));
                    }
                }
            }
        }

        /// <summary>
        /// Fills display-only details of each bound edit row: the "active / total" count for node
        /// rows, a date tooltip for material rows, header colouring and the material text in the
        /// Node box; for pager items it hides the page-size controls.
        /// </summary>
        protected void RadGridHierarchy_ItemDataBound(object sender, Telerik.Web.UI.GridItemEventArgs e)
        {
            if (e.Item is GridEditableItem && e.Item.IsInEditMode)
            {
                GridDataItem item = (GridDataItem)e.Item;

                bool ExistConditions = false;
                ((TextBox)item["VolumeRequested"].Controls[0]).Width = Unit.Pixel(50);
                ((TextBox)item["VolumeTarget"].Controls[0]).Width = Unit.Pixel(50);

                DeeperNodeInformation tmpNode = new DeeperNodeInformation();

                // Empty material ID marks a node row, as in ItemCreated.
                string tmpMRDR_ID = item.GetDataKeyValue("Material_MARA_ID").ToString();
                string tmpMaterialHierarchyNodeCode = item.GetDataKeyValue("MaterialHierarchyNodeCode").ToString();
                if (tmpMRDR_ID == "")
                {
                    // Reads the aggregates built by FillDeeperNodeInformation; a code without an
                    // entry shows "0 / 0".
                    tmpNode = GetActiveConditionsFromDict(tmpMaterialHierarchyNodeCode);
                    // Example: ActiveCount 2 and Count 5 render as "2 / 5".
                    item["CondCount"].Text = tmpNode.ActiveCount.ToString() + " / " + tmpNode.Count.ToString();
                }
                else
                {
                    TableCell tc1 = item["MRDR"];
                    TableCell tc2 = item["SalesStatus"];
                    TableCell tc3 = item["Code"];

                    string strErrorMessage = "";

                    try
                    {
                        // LaunchDate and DelistDate must be in the table's DataKeyNames; a missing
                        // or DBNull value makes the cast throw, and the empty catch then leaves
                        // the tooltip empty.
                        strErrorMessage =
                            "Validity period: " +
                            string.Format("{0:dd.MM.yyyy}",
                                   ((DateTime)(item.OwnerTableView.DataKeyValues[item.ItemIndex]["LaunchDate"])))
                             + " - " +
                            string.Format("{0:dd.MM.yyyy}",
                                   ((DateTime)(item.OwnerTableView.DataKeyValues[item.ItemIndex]["DelistDate"])))
                            + "\n (LaunchDate - DelistDate";
                    }
                    catch
                    {
                    }

                    tc1.ToolTip = strErrorMessage;
                    tc2.ToolTip = strErrorMessage;
                    tc3.ToolTip = strErrorMessage;
                }

                TableCell tcell = item["Node"];
                tcell.ToolTip = tmpMaterialHierarchyNodeCode;

                System.Web.UI.WebControls.Image imageNodeInfo = (item["columnNodeInfo"].Controls[0] as System.Web.UI.WebControls.Image);

                string tmpimage = "~/css/img/blank.gif";
                string tmptooltip = "";
                if (ExistConditions)
                {
                    tmpimage = "~/css/img/yellow_light16.gif";
                    tmptooltip = "Conditions are set";
                }

                // Node rows get the header colour on both the row and the read-only Node textbox;
                // material rows show MaterialText instead of the node code, which stays available
                // as the cell tooltip.
                if (tmpMRDR_ID == "")
                {
                    item.BackColor = _COLORHeader;
                    ((TextBox)item["Node"].Controls[0]).BackColor = _COLORHeader;
                }
                else
                {
                    ((TextBox)item["Node"].Controls[0]).Text = item.OwnerTableView.DataKeyValues[item.ItemIndex]["MaterialText"].ToString();
                }
            }
            else if (e.Item is GridPagerItem)
            {
                // The pager is the only other item type handled; read-only rows get no extra
                // formatting here.
                GridPagerItem pagerItem = (GridPagerItem)e.Item;

                //Disable PageSize ComboBox
                Label ChangePageSizeLabel = (Label)pagerItem.FindControl("ChangePageSizeLabel");
                // Both FindControl results are used without a null check, so the pager must
                // contain ChangePageSizeLabel and PageSizeComboBox.
                ChangePageSizeLabel.Visible = false;

                RadComboBox PageSizeComboBox = (RadComboBox)pagerItem.FindControl("PageSizeComboBox");
                PageSizeComboBox.Visible = false;
            }
        }

        /// <summary>
        /// Collapses the grid after a bind only while FirstRun is set, i.e. after Initial and until
        /// a collapse has run over at least one item.
        /// </summary>
        protected void RadGridHierarchy_DataBound(object sender, EventArgs e)
        {
            if (FirstRun)
            {
                RadGridHierarchy_Collapse();
            }
        }

        /// <summary>
        /// Sets every item of RadGridHierarchy.Items to not expanded.
        /// </summary>
        private void RadGridHierarchy_Collapse()
        {
            foreach (GridDataItem item in RadGridHierarchy.Items)
            {
                // Cleared inside the loop, so FirstRun stays true when the grid has no items.
                FirstRun = false;
                item.Expanded = false;
            }
        }
    }
}
