<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Test.aspx.cs" Inherits="WebApplication1.Test" %>
<%@ Register Assembly="Telerik.Web.UI" Namespace="Telerik.Web.UI" TagPrefix="telerik" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Contract material hierarchy</title>
</head>
<body>
  <form id="form1" runat="server">
    <telerik:RadScriptManager ID="RadScriptManager1" runat="server" />
    <telerik:RadAjaxManagerProxy ID="RadAjaxManagerProxy1" runat="server" />
    <telerik:RadAjaxLoadingPanel ID="RadAjaxLoadingPanel1" runat="server" />
    <telerik:RadGrid ID="RadGrid1" runat="server" />
    <asp:Panel ID="PanelMaterialHierarchy" runat="server">
      <telerik:RadGrid ID="RadGridHierarchy" runat="server"
        OnNeedDataSource="RadGridHierarchy_NeedDataSource" OnDetailTableDataBind="RadGridHierarchy_DetailTableDataBind"
        OnPreRender="RadGridHierarchy_PreRender" OnItemCommand="RadGridHierarchy_ItemCommand"
        OnItemCreated="RadGridHierarchy_ItemCreated" OnItemDataBound="RadGridHierarchy_ItemDataBound"
        OnDataBound="RadGridHierarchy_DataBound">
        <MasterTableView AllowPaging="true" PageSize="3" DataKeyNames="MaterialHierarchyNodeID,MaterialHierarchyNodeCode,Material_MARA_ID,MaterialText,LaunchDate,DelistDate">
          <Columns>
            <telerik:GridBoundColumn UniqueName="Node" DataField="NodeText" HeaderText="Node" />
            <telerik:GridTemplateColumn UniqueName="CondCount" HeaderText="Active / total">
              <ItemTemplate><asp:Literal ID="LiteralCondCount" runat="server" /></ItemTemplate>
            </telerik:GridTemplateColumn>
            <telerik:GridTemplateColumn UniqueName="columnNodeInfo">
              <ItemTemplate><asp:Image ID="ImageNodeInfo" runat="server" /></ItemTemplate>
            </telerik:GridTemplateColumn>
            <telerik:GridBoundColumn UniqueName="Code" DataField="Code" HeaderText="Code" />
            <telerik:GridBoundColumn UniqueName="MRDR" DataField="Mrdr_MATNR" HeaderText="MRDR" />
            <telerik:GridBoundColumn UniqueName="SalesStatus" DataField="SalesStatus" HeaderText="Sales status" />
            <telerik:GridBoundColumn UniqueName="VolumeTarget" DataField="VolumeTarget" HeaderText="Target volume" />
            <telerik:GridBoundColumn UniqueName="VolumeRequested" DataField="VolumeRequested" HeaderText="Requested volume" />
            <telerik:GridBoundColumn UniqueName="NetPrice" DataField="NetPrice" HeaderText="Net price" />
          </Columns>
          <DetailTables>
            <telerik:GridTableView DataKeyNames="MaterialHierarchyNodeID,MaterialHierarchyNodeCode,Material_MARA_ID,MaterialText,LaunchDate,DelistDate">
              <Columns>
                <telerik:GridBoundColumn UniqueName="Node" DataField="NodeText" HeaderText="Node" />
                <telerik:GridTemplateColumn UniqueName="CondCount" HeaderText="Active / total">
                  <ItemTemplate><asp:Literal ID="LiteralCondCount" runat="server" /></ItemTemplate>
                </telerik:GridTemplateColumn>
                <telerik:GridTemplateColumn UniqueName="columnNodeInfo">
                  <ItemTemplate><asp:Image ID="ImageNodeInfo" runat="server" /></ItemTemplate>
                </telerik:GridTemplateColumn>
                <telerik:GridBoundColumn UniqueName="Code" DataField="Code" HeaderText="Code" />
                <telerik:GridBoundColumn UniqueName="MRDR" DataField="Mrdr_MATNR" HeaderText="MRDR" />
                <telerik:GridBoundColumn UniqueName="SalesStatus" DataField="SalesStatus" HeaderText="Sales status" />
                <telerik:GridBoundColumn UniqueName="VolumeTarget" DataField="VolumeTarget" HeaderText="Target volume" />
                <telerik:GridBoundColumn UniqueName="VolumeRequested" DataField="VolumeRequested" HeaderText="Requested volume" />
                <telerik:GridBoundColumn UniqueName="NetPrice" DataField="NetPrice" HeaderText="Net price" />
              </Columns>
              <DetailTables>
                <telerik:GridTableView DataKeyNames="MaterialHierarchyNodeID,MaterialHierarchyNodeCode,Material_MARA_ID,MaterialText,LaunchDate,DelistDate">
                  <Columns>
                    <telerik:GridBoundColumn UniqueName="Node" DataField="NodeText" HeaderText="Node" />
                    <telerik:GridTemplateColumn UniqueName="CondCount" HeaderText="Active / total">
                      <ItemTemplate><asp:Literal ID="LiteralCondCount" runat="server" /></ItemTemplate>
                    </telerik:GridTemplateColumn>
                    <telerik:GridTemplateColumn UniqueName="columnNodeInfo">
                      <ItemTemplate><asp:Image ID="ImageNodeInfo" runat="server" /></ItemTemplate>
                    </telerik:GridTemplateColumn>
                    <telerik:GridBoundColumn UniqueName="Code" DataField="Code" HeaderText="Code" />
                    <telerik:GridBoundColumn UniqueName="MRDR" DataField="Mrdr_MATNR" HeaderText="MRDR" />
                    <telerik:GridBoundColumn UniqueName="SalesStatus" DataField="SalesStatus" HeaderText="Sales status" />
                    <telerik:GridBoundColumn UniqueName="VolumeTarget" DataField="VolumeTarget" HeaderText="Target volume" />
                    <telerik:GridBoundColumn UniqueName="VolumeRequested" DataField="VolumeRequested" HeaderText="Requested volume" />
                    <telerik:GridBoundColumn UniqueName="NetPrice" DataField="NetPrice" HeaderText="Net price" />
                  </Columns>
                  <DetailTables>
                    <telerik:GridTableView DataKeyNames="MaterialHierarchyNodeID,MaterialHierarchyNodeCode,Material_MARA_ID,MaterialText,LaunchDate,DelistDate">
                      <Columns>
                        <telerik:GridBoundColumn UniqueName="Node" DataField="NodeText" HeaderText="Node" />
                        <telerik:GridTemplateColumn UniqueName="CondCount" HeaderText="Active / total">
                          <ItemTemplate><asp:Literal ID="LiteralCondCount" runat="server" /></ItemTemplate>
                        </telerik:GridTemplateColumn>
                        <telerik:GridTemplateColumn UniqueName="columnNodeInfo">
                          <ItemTemplate><asp:Image ID="ImageNodeInfo" runat="server" /></ItemTemplate>
                        </telerik:GridTemplateColumn>
                        <telerik:GridBoundColumn UniqueName="Code" DataField="Code" HeaderText="Code" />
                        <telerik:GridBoundColumn UniqueName="MRDR" DataField="Mrdr_MATNR" HeaderText="MRDR" />
                        <telerik:GridBoundColumn UniqueName="SalesStatus" DataField="SalesStatus" HeaderText="Sales status" />
                        <telerik:GridBoundColumn UniqueName="VolumeTarget" DataField="VolumeTarget" HeaderText="Target volume" />
                        <telerik:GridBoundColumn UniqueName="VolumeRequested" DataField="VolumeRequested" HeaderText="Requested volume" />
                        <telerik:GridBoundColumn UniqueName="NetPrice" DataField="NetPrice" HeaderText="Net price" />
                      </Columns>
                    </telerik:GridTableView>
                  </DetailTables>
                </telerik:GridTableView>
              </DetailTables>
            </telerik:GridTableView>
          </DetailTables>
        </MasterTableView>
      </telerik:RadGrid>
    </asp:Panel>
    <asp:Button ID="ButtonSave" runat="server" Text="Save" OnClick="ButtonSave_Click" />
    <telerik:RadInputManager ID="RadInputManager1" runat="server">
      <telerik:NumericTextBoxSetting BehaviorID="NumericBehavior1" />
    </telerik:RadInputManager>
  </form>
</body>
</html>
