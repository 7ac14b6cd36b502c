<%@ Control Language="C#" Inherits="SlamCms.SharePoint.FieldTypes.FilteredLookupFieldEditor, SlamCms.SharePoint" %>
List: <asp:DropDownList ID="ddlLookupFieldTargetList" runat="server" />
Column: <asp:DropDownList ID="ddlLookupFieldTargetField" runat="server" />
Save: <asp:DropDownList ID="ddlLookupFieldSaveValue" runat="server" />
Query (CAML): <asp:TextBox ID="txtQuery" runat="server" TextMode="MultiLine" />
<asp:CheckBox ID="cbDefaultToFirstValue" runat="server" Text="Default to first value" />
