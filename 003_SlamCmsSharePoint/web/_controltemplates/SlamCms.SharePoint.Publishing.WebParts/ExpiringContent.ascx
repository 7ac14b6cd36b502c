<%@ Control Language="C#" Inherits="SlamCms.SharePoint.Publishing.WebParts.ExpiringContentControl, SlamCms.SharePoint" AutoEventWireup="true" %>
<div id="settingsContainer" runat="server" style="display: none">
  <span class="pageSize"><asp:Literal ID="ltPageSize" runat="server" /></span>
  <span class="daysScope"><asp:Literal ID="ltDaysScope" runat="server" /></span>
  <span class="setKey"><asp:Literal ID="ltSetKey" runat="server" /></span>
</div>
<div id="controlsContainer" runat="server">
  <asp:CheckBox ID="includeExpiredContentCheckBox" runat="server" Text="Include expired content" />
  <asp:LinkButton ID="generateExcelLink" runat="server" Text="Export to Excel" OnClick="generateExcelLink_Click" />
</div>
<asp:GridView ID="exportContentGrid" runat="server" Visible="false" />
<asp:Literal ID="ltInitScript" runat="server" />
