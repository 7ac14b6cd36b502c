<%@ Page Language="C#" Inherits="SlamCms.SharePoint.UtilityPages.UpgradeNoteFields, SlamCms.SharePoint" AutoEventWireup="true" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<html>
<head runat="server"><title>Upgrade note fields</title></head>
<body>
<form runat="server">
  <SharePoint:FormDigest ID="spFormDigestControl" runat="server" />
  <p>Fields (Field;Field): <asp:TextBox ID="txtFields" runat="server" /></p>
  <asp:Button ID="btnUpgradeToNote" runat="server" Text="Upgrade to note" />
  <asp:Button ID="btnUpdate" runat="server" Text="Update" />
  <asp:Button ID="btnUpdateLists" runat="server" Text="Update lists" />
  <pre><asp:Literal ID="messages" runat="server" /></pre>
</form>
</body>
</html>
