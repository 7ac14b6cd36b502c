using System;
using System.ComponentModel;
using System.Reflection;
using SlamCms.Configuration;

namespace SlamCms.Common
{
    public static class ConfigurationHelpers
    {
        /// <summary>
        /// The Environment.config setting named key, converted to T (invariant culture); the
        /// default when the setting is absent.
        /// </summary>
        public static T GetEnvironmentSetting<T>(string key, T defaultValue)
        {
            var value = SlamCms.Configuration.ConfigurationManager.Environment.Settings[key];
            if (value == null)
            {
                return defaultValue;
            }
            return (T)ConvertValue(value, typeof(T));
        }

        /// <summary>
        /// Sets each public writable property of the configuration object whose name is a key of
        /// its Settings to that setting's value, converted to the property type.
        /// </summary>
        public static void LoadProperties(IConfigurationSettings configuration)
        {
            Ensure.ArgumentNotNull(configuration, "configuration");

            foreach (var property in configuration.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanWrite || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }
                var value = configuration.Settings[property.Name];
                if (value != null)
                {
                    property.SetValue(configuration, ConvertValue(value, property.PropertyType), null);
                }
            }
        }

        private static object ConvertValue(string value, Type type)
        {
            if (type == typeof(string))
            {
                return value;
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
        }
    }
}
