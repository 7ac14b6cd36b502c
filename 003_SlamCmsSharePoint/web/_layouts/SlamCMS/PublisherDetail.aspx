<%@ Page Language="C#" AutoEventWireup="true" %>
<%@ Register TagPrefix="slam" TagName="AddPublisherDetail" Src="~/_controltemplates/SlamCms.SharePoint.Publishing.WebParts/PublisherManager/AddPublisherDetail.ascx" %>
<%-- The publisher manager's dialog: ?mode=New|Edit&userId=N[&keywords=Publishers;Editors]. --%>
<script runat="server">
protected void Page_Init(object sender, EventArgs e)
{
	detail.Mode = Request.QueryString["mode"] == "Edit" ? SlamCms.SharePoint.Publishing.WebParts.ControlMode.Edit : SlamCms.SharePoint.Publishing.WebParts.ControlMode.New;
	detail.UserID = Request.QueryString["userId"] == null ? 0 : int.Parse(Request.QueryString["userId"]);
	if (Request.QueryString["keywords"] != null)
		detail.RoleKeywords = Request.QueryString["keywords"];
}
</script>
<html>
<head runat="server"><title>Publisher</title></head>
<body>
<form id="form1" runat="server"><slam:AddPublisherDetail ID="detail" runat="server" /></form>
</body>
</html>
