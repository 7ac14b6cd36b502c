<%@ Page Language="C#" Inherits="SlamCms.SharePoint.SlamCmsFileUpload, SlamCms.SharePoint" AutoEventWireup="true" %>
