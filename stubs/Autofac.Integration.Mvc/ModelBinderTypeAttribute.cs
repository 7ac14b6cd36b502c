// Stand-in for Autofac.Integration.Mvc: names the model types an IModelBinder class binds, for
// RegisterModelBinders.
using System;
using System.Collections.Generic;

namespace Autofac.Integration.Mvc
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class ModelBinderTypeAttribute : Attribute
	{
		public ModelBinderTypeAttribute(params Type[] targetTypes)
		{
			if (targetTypes == null)
				throw new ArgumentNullException("targetTypes");
			TargetTypes = targetTypes;
		}

		public IEnumerable<Type> TargetTypes { get; private set; }
	}
}
