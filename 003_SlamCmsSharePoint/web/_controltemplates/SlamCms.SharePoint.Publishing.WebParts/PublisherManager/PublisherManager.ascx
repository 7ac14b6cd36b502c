<%@ Control Language="C#" Inherits="SlamCms.SharePoint.Publishing.WebParts.PublisherManagerControl, SlamCms.SharePoint" AutoEventWireup="true" %>
<%-- The publishers table, filled by the client from UserManagementService.svc/GetPublishers. --%>
<table class="publishers" data-keywords="<%= HttpUtility.HtmlAttributeEncode(Keywords) %>" data-page-size="<%= PageSize %>"></table>
<a href="/_layouts/SlamCMS/PublisherDetail.aspx?mode=New&amp;keywords=<%= HttpUtility.UrlEncode(Keywords) %>">Add publisher</a>
