<%@ Control Language="C#" Inherits="SlamCms.SharePoint.FieldTypes.EnhancedFileUploadFieldEditor, SlamCms.SharePoint" %>
<%@ Register TagPrefix="wssuc" TagName="InputFormControl" Src="~/_controltemplates/InputFormControl.ascx" %>
Storage: <asp:DropDownList ID="ddlStorageMode" runat="server"><asp:ListItem Value="File System" /><asp:ListItem Value="Document Library" /><asp:ListItem Value="Picture Library" /><asp:ListItem Value="Amazon S3" /></asp:DropDownList>
<wssuc:InputFormControl ID="ifcFileSystem" runat="server" LabelText="Folder:"><Template_Control><asp:TextBox ID="txtSaveLocation" runat="server" /></Template_Control></wssuc:InputFormControl>
<wssuc:InputFormControl ID="ifcDocumentLibrary" runat="server" LabelText="Document library:"><Template_Control><asp:DropDownList ID="ddlSaveList" runat="server" /></Template_Control></wssuc:InputFormControl>
<wssuc:InputFormControl ID="ifcPictureLibrary" runat="server" LabelText="Picture library:"><Template_Control><asp:DropDownList ID="ddSavePictureList" runat="server" /></Template_Control></wssuc:InputFormControl>
<wssuc:InputFormControl ID="ifcAmazonBucket" runat="server" LabelText="Bucket:"><Template_Control><asp:TextBox ID="txtBucket" runat="server" /></Template_Control></wssuc:InputFormControl>
<wssuc:InputFormControl ID="ifcAmazonAccessKey" runat="server" LabelText="Access key:"><Template_Control><asp:TextBox ID="txtAccessKey" runat="server" /></Template_Control></wssuc:InputFormControl>
<wssuc:InputFormControl ID="ifcAmazonSignature" runat="server" LabelText="Secret key:"><Template_Control><asp:TextBox ID="txtSecretKey" runat="server" TextMode="Password" /></Template_Control></wssuc:InputFormControl>
Allowed extensions: <asp:TextBox ID="txtAllowedFileExtensions" runat="server" />
<asp:CheckBox ID="chkUniqueFileNames" runat="server" Text="Unique file names" />
<asp:CheckBox ID="chkCreateFolders" runat="server" Text="Unique folders" />
Maximum files: <asp:TextBox ID="txtMaxFilesPerListItem" runat="server" />
