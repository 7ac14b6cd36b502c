<%@ Assembly Name="Microsoft.SharePoint"%><%@ Assembly Name="Autofac.Integration.Web"%><%@ Application Language="C#" Inherits="SlamCms.SharePoint.Core.SlamCmsApplication, SlamCms.SharePoint" %>
