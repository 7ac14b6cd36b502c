<%@ Page Language="C#" Inherits="SlamCms.SharePoint.UtilityPages.VerifyContentItems, SlamCms.SharePoint" AutoEventWireup="true" %>
<html>
<head runat="server"><title>Verify content items</title></head>
<body>
<form runat="server">
<div id="buttons" runat="server">
  <asp:Button ID="btnVerify" runat="server" Text="Verify" />
  <asp:Button ID="btnVerifyPrevious" runat="server" Text="Verify previous" />
  <asp:Button ID="btnVerifyAndSync" runat="server" Text="Verify and sync" />
</div>
<div id="reports" runat="server" visible="false">
  <h3><asp:Literal ID="ltNotFoundContentItem" runat="server" />Not in the content database</h3>
  <asp:GridView ID="gridContentItemNotFound" runat="server" AutoGenerateColumns="true">
    <Columns><asp:TemplateField><ItemTemplate><asp:Button ID="fix" runat="server" Text="Fix" CommandArgument='<%# Eval("EditLink") %>' OnCommand="fixMissingContentItemButton_Command" /></ItemTemplate></asp:TemplateField></Columns>
  </asp:GridView>
  <h3><asp:Literal ID="ltListRelativeID" runat="server" />List item id mismatch</h3>
  <asp:GridView ID="gridListRelativeID" runat="server" AutoGenerateColumns="true">
    <Columns><asp:TemplateField><ItemTemplate><asp:Button ID="fix" runat="server" Text="Fix" CommandArgument='<%# Eval("EditLink") %>' OnCommand="fixMismatchListRelativeIdButton_Command" /></ItemTemplate></asp:TemplateField></Columns>
  </asp:GridView>
  <asp:GridView ID="gridListRelativeIDUpdated" runat="server" AutoGenerateColumns="true" Visible="false" />
  <h3>List mismatch</h3>
  <asp:GridView ID="gridListID" runat="server" AutoGenerateColumns="true" />
  <h3>Duplicate SLAM ids</h3>
  <asp:GridView ID="gridDuplicateSlamIds" runat="server" AutoGenerateColumns="true">
    <Columns><asp:TemplateField><ItemTemplate><asp:Button ID="fix" runat="server" Text="New SLAM ID" CommandArgument='<%# Eval("EditLink") %>' OnCommand="assignNewSlamIdButton_Command" /></ItemTemplate></asp:TemplateField></Columns>
  </asp:GridView>
  <h3>Mismatching statuses</h3>
  <asp:GridView ID="gridMismatchingStatuses" runat="server" AutoGenerateColumns="true">
    <Columns><asp:TemplateField><ItemTemplate><asp:Button ID="fix" runat="server" Text="Fix" CommandArgument='<%# Eval("EditLink") %>' OnCommand="fixMismatchedStatusButton_Command" /></ItemTemplate></asp:TemplateField></Columns>
  </asp:GridView>
  <h3><asp:Literal ID="ltSharePointNotFound" runat="server" />Not in SharePoint</h3>
  <asp:GridView ID="gridSharePointNotFound" runat="server" AutoGenerateColumns="true">
    <Columns><asp:TemplateField><ItemTemplate><asp:Button ID="fix" runat="server" Text="Retire" CommandArgument='<%# Eval("ContentItemID") %>' OnCommand="fixMissingSharePointItemButton_Command" /></ItemTemplate></asp:TemplateField></Columns>
  </asp:GridView>
</div>
</form>
</body>
</html>
