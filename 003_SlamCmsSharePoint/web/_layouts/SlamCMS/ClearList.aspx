<%@ Page Language="C#" Inherits="SlamCms.SharePoint.UtilityPages.ClearList, SlamCms.SharePoint" AutoEventWireup="true" %>
<html>
<head runat="server"><title>Clear list</title></head>
<body><form runat="server"><asp:Literal ID="ltMessage" runat="server" /></form></body>
</html>
