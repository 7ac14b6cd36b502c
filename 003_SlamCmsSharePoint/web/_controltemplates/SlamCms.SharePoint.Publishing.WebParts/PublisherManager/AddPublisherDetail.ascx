<%@ Control Language="C#" Inherits="SlamCms.SharePoint.Publishing.WebParts.AddPublisherDetail, SlamCms.SharePoint" AutoEventWireup="true" %>
<asp:Literal ID="ltError" runat="server" />
<select id="selectUsers" runat="server"></select>
<input type="text" id="txtUser" runat="server" />
<asp:HiddenField ID="hdnSelectedUser" runat="server" />
<select id="selectRoles" runat="server" multiple="true"></select>
<asp:HiddenField ID="hdnSelectedRoles" runat="server" />
<select id="selectTopics" runat="server" multiple="true"></select>
<asp:HiddenField ID="hdnSelectedTopics" runat="server" />
<asp:TextBox ID="txtDisplay" runat="server" Visible="false" />
<asp:Button ID="btnAddUser" runat="server" Text="Add" OnClick="AddUser_OnClick" />
<asp:Button ID="btnSaveUser" runat="server" Text="Save" OnClick="btnSaveUser_Click" />
<asp:Button ID="btnDelete" runat="server" Text="Delete" OnClick="btnDelete_Click" />
<asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" />
