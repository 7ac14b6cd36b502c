/*
 * Supplies MVC model binders for two cases. PagerConfiguration is registered through Autofac's
 * ModelBinderType attribute and gets a page size from the request. SlamModelBinderProvider hands
 * int, string, float and double arrays to SeparatedValuesModelBinder, which reads one route or
 * request value and splits it on '/' and ','.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Autofac.Integration.Mvc;
using SlamCms.Common;
using SlamCms.Web;

namespace SlamCms.Web.Mvc
{
    [ModelBinderType(typeof(PagerConfiguration))]
    public class PagerConfigurationModelBinder : IModelBinder
    {
        /// <summary>
        /// Reads the value under the model's name. A value that is missing, does not parse as an
        /// int, or is zero or negative becomes int.MaxValue: "25" gives 25, while "abc" or "-3"
        /// gives int.MaxValue.
        /// </summary>
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var pagerSizeRaw = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
            int pagerSize = 0;

            if (pagerSizeRaw != null && pagerSizeRaw.RawValue != null)
            {
                int.TryParse(pagerSizeRaw.RawValue.ToString(), out pagerSize);
            }

            if (pagerSize <= 0)
            {
                pagerSize = int.MaxValue;
            }

            return new PagerConfiguration { ItemsPerPage = pagerSize };
        }
    }

    public class SlamModelBinderProvider : IModelBinderProvider
    {
        /// <summary>
        /// Returning null for any other type lets MVC fall back to its other providers and the
        /// default binder.
        /// </summary>
        public IModelBinder GetBinder(Type modelType)
        {
            if (modelType.IsArray)
            {
                if (modelType.In(typeof (int[]), typeof (string[]), typeof (float[]), typeof (double[])))
                {
                    return new SeparatedValuesModelBinder();
                }
            }

            return null;
        }
    }

    public class SeparatedValuesModelBinder : IModelBinder
    {
        /// <summary>
        /// Route data takes priority over the request collection. For example, "1,2//3" bound to
        /// int[] splits into "1", "2" and "3", with empty pieces removed, and gives {1, 2, 3}. A
        /// non-numeric piece makes Convert throw, and float and double parsing follow the current
        /// culture. A missing value binds as null, not as an empty array.
        /// </summary>
        public object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            string rawValue = null;
            if (controllerContext.RouteData.Values[bindingContext.ModelName] != null)
            {
                rawValue = controllerContext.RouteData.Values[bindingContext.ModelName].ToString();
            }
            else if (controllerContext.HttpContext.Request[bindingContext.ModelName] != null)
            {
                rawValue = controllerContext.HttpContext.Request[bindingContext.ModelName];
            }

            if (rawValue == null)
            {
                return null;
            }

            var values = rawValue.Split("/,".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            if (bindingContext.ModelType == typeof(int[]))
            {
                return values.Select(v => Convert.ToInt32(v)).ToArray();
            }
            else if(bindingContext.ModelType == typeof(float[]))
            {
                return values.Select(v => Convert.ToSingle(v)).ToArray();
            }
            else if (bindingContext.ModelType == typeof(double[]))
            {
                return values.Select(v => Convert.ToDouble(v)).ToArray();
            }
            else if (bindingContext.ModelType == typeof(string[]))
            {
                return values;
            }

            return null;
        }
    }
}
