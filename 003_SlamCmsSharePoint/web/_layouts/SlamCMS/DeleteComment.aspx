<%@ Page Language="C#" Inherits="SlamCms.SharePoint.Publishing.Pages.DeleteComment, SlamCms.SharePoint" AutoEventWireup="true" %>
<html>
<head id="Head1" runat="server"><title>Delete comment</title></head>
<body>
<form id="form1" runat="server">
  <p>Delete this comment?</p>
  <asp:Button ID="btnAccept" runat="server" Text="Accept" OnClick="btnAccept_Click" />
  <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
</form>
</body>
</html>
