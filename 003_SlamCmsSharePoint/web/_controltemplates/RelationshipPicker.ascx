<%@ Control Language="C#" Inherits="SlamCms.SharePoint.FieldTypes.RelationshipPicker, SlamCms.SharePoint" %>
List: <asp:DropDownList ID="ddlList" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddlList_SelectedIndexChanged" />
Sort by: <asp:DropDownList ID="ddlSortFields" runat="server" />
<asp:DropDownList ID="ddlSortOrder" runat="server"><asp:ListItem Value="Ascending" /><asp:ListItem Value="Descending" /></asp:DropDownList>
Maximum items: <asp:TextBox ID="txtMaxItems" runat="server" />
