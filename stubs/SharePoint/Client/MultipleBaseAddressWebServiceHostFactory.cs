// Stand-in for SharePoint 2010's MultipleBaseAddressWebServiceHostFactory (Microsoft.SharePoint.Client.Services):
// the service host factory a REST .svc under _vti_bin names. Finds the service type by the name the .svc gives
// (ASP.NET's BuildManager over bin) and makes WCF's WebServiceHost for it (webHttp endpoints).
using System;
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.Web.Compilation;

namespace Microsoft.SharePoint.Client.Services
{
	public class MultipleBaseAddressWebServiceHostFactory : WebServiceHostFactory
	{
		public override ServiceHostBase CreateServiceHost(string constructorString, Uri[] baseAddresses)
		{
			return CreateServiceHost(BuildManager.GetType(constructorString, true), baseAddresses);
		}
	}
}
