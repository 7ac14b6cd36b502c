<%@ Control Language="C#" Inherits="SlamCms.SharePoint.Tagging.WebParts.TagManagerUserControl, SlamCms.SharePoint" AutoEventWireup="true" %>
<asp:DropDownList ID="tagTreeList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="tagTreeList_SelectedIndexChanged" />
<span class="tagTreeListValue" style="display: none"><asp:Literal ID="tagTreeListValue" runat="server" /></span>
<div id="tagTree"></div>
