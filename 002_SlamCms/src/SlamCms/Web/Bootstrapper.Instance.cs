using System;

namespace SlamCms.Web
{
	public abstract partial class Bootstrapper
	{
		/// <summary>
		/// Creates a bootstrapper through its parameterless constructor, which may be non-public.
		/// </summary>
		private static Bootstrapper GetBootstrapperInstance(Type type)
		{
			return (Bootstrapper)Activator.CreateInstance(type, true);
		}
	}
}
