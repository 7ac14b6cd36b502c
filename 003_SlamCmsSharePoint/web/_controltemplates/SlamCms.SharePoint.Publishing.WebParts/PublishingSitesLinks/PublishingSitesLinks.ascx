<%@ Control Language="C#" %>
<%-- The links to the publishing pages of the site collection: its webs, each with its content. --%>
<ul class="publishing-sites">
<% foreach (Microsoft.SharePoint.SPWeb web in Microsoft.SharePoint.SPContext.Current.Site.AllWebs) { %>
  <li><a href="<%= HttpUtility.HtmlAttributeEncode(web.Url) %>"><%= HttpUtility.HtmlEncode(web.Title) %></a></li>
<% } %>
</ul>
