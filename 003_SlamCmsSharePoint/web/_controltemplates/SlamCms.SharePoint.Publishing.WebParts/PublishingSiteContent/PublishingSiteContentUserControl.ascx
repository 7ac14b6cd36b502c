<%@ Control Language="C#" Inherits="SlamCms.SharePoint.Publishing.WebParts.PublishingSiteContentUserControl, SlamCms.SharePoint" AutoEventWireup="true" %>
<div id="ContentTableContainer" runat="server"></div>
<asp:Literal ID="ltInitScript" runat="server" />
