using System;
using System.Web;
using Autofac;
using Autofac.Core;
using SlamCms.Configuration;
using Slam.FieldTypes;

namespace SlamCms.SharePoint.FieldTypes
{
    public class SlamCmsFieldControl : SlamFieldControl
    {
        protected override void OnInit(EventArgs e)
        {
            // Get the httpApplication object for this request and cast it
            // as an IContaienrProviderAccessor, which will allow us to
            // fetch the container and perform Dependency Injection
            // The request begin method has already happened when this point 
            // is reached so we can safely get the RequestLifetime dependency container
            var containerProvider = (Autofac.Integration.Web.IContainerProviderAccessor)HttpContext.Current.ApplicationInstance;
            // The cast throws if the application does not implement IContainerProviderAccessor.
            containerProvider
                .ContainerProvider
                .RequestLifetime
                .InjectProperties(this);

            // Properties are injected and the layout set before base.OnInit runs, so both are in
            // place during base initialization.
            ConfigurationManager.SetControlLayout(this, "Forms/DefaultEdit.ascx");
            base.OnInit(e);
        }
    }
}
