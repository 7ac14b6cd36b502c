using System;
using System.Collections.Generic;
using System.Linq;

namespace SharePointHost
{
	/// <summary>
	/// One thing SharePoint does with the product (start the application, activate a feature, add
	/// a list item...), named on the command line as "name key=value ...". Every concrete subclass
	/// in this assembly is a job; Run returns what is printed.
	/// </summary>
	public abstract class HostJob
	{
		public abstract string Name { get; }

		public abstract string Usage { get; }

		public abstract string Run(Farm farm, IDictionary<string, string> args);

		public static IList<HostJob> All()
		{
			return typeof(HostJob).Assembly.GetTypes()
				.Where(t => !t.IsAbstract && typeof(HostJob).IsAssignableFrom(t))
				.Select(t => (HostJob)Activator.CreateInstance(t))
				.OrderBy(j => j.Name)
				.ToList();
		}

		public static HostJob Find(string name)
		{
			var job = All().FirstOrDefault(j => j.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
			if (job == null)
				throw new ArgumentException("Unknown job '" + name + "'. Run without arguments for the list.");
			return job;
		}

		protected static string Arg(IDictionary<string, string> args, string key, string defaultValue = null)
		{
			string value;
			if (args.TryGetValue(key, out value))
				return value;
			if (defaultValue == null)
				throw new ArgumentException("Missing argument " + key + "=...");
			return defaultValue;
		}
	}
}
