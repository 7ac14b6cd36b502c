<%@ Page Language="C#" Inherits="SlamCms.SharePoint.Redirector, SlamCms.SharePoint" AutoEventWireup="true" %>
