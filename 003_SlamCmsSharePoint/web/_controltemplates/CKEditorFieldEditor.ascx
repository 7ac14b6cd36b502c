<%@ Control Language="C#" Inherits="SlamCms.SharePoint.FieldTypes.CKEditorFieldEditor, SlamCms.SharePoint" %>
<asp:CheckBox ID="saveAsRichTextCheck" runat="server" Text="Save as rich text" />
Config file: <asp:TextBox ID="txtConfigFile" runat="server" />
Document library: <asp:DropDownList ID="ddlDocumentLibraryList" runat="server" />
Image library: <asp:DropDownList ID="ddlImageLibraryList" runat="server" />
