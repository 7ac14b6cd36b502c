<%@ Control Language="C#" Inherits="SlamCms.SharePoint.FieldTypes.FixedValueFieldEditor, SlamCms.SharePoint" %>
Fixed value: <asp:TextBox ID="txtFixedValue" runat="server" />
