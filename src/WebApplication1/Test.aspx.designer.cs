namespace WebApplication1
{
    public partial class Test
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;

        protected global::Telerik.Web.UI.RadAjaxManagerProxy RadAjaxManagerProxy1;

        protected global::Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;

        protected global::Telerik.Web.UI.RadGrid RadGrid1;

        protected global::System.Web.UI.WebControls.Panel PanelMaterialHierarchy;

        protected global::Telerik.Web.UI.RadGrid RadGridHierarchy;

        protected global::Telerik.Web.UI.RadInputManager RadInputManager1;

        protected global::System.Web.UI.WebControls.Button ButtonSave;
    }
}
