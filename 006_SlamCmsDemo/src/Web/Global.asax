<%@ Application Codebehind="Global.asax.cs" Inherits="SlamCmsDemo.Web.MvcApplication" Language="C#" %>
