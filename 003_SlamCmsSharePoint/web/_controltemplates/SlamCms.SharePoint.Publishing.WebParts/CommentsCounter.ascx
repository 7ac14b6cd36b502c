<%@ Control Language="C#" Inherits="SlamCms.SharePoint.Publishing.WebParts.CommentsCounterControl, SlamCms.SharePoint" AutoEventWireup="true" %>
<div class="comments-counter">
  <p>Comments: <asp:Literal ID="ltTotal" runat="server" Text="0" /></p>
  <p>Last submitted: <asp:Literal ID="ltLastSubmitted" runat="server" /></p>
  <a href="<asp:Literal ID="ltCommentsManagerUrl" runat="server" />">Manage comments</a>
</div>
