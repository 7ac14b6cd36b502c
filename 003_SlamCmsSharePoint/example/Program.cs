using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SharePointHost
{
	/// <summary>
	/// Plays SharePoint's part for SlamCms.SharePoint: builds the example farm over the content
	/// database, then runs the jobs of the command line in order, printing what each returns.
	///
	///   SharePointHost [--data folder] job key=value ... [+ job key=value ...]
	///
	/// --data is the folder of the content database SlamCmsDemo.db (the demo's App_Data by
	/// default); a missing database is created from the schema and the demo data, as the demo's
	/// start does.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			var list = args.ToList();
			string dataFolder = null;
			int i = list.IndexOf("--data");
			if (i >= 0 && i + 1 < list.Count)
			{
				dataFolder = list[i + 1];
				list.RemoveRange(i, 2);
			}
			if (list.Count == 0)
			{
				Console.WriteLine("Usage: SharePointHost [--data folder] job key=value ... [+ job key=value ...]");
				foreach (var job in HostJob.All())
					Console.WriteLine("  {0,-24} {1}", job.Name, job.Usage);
				return 1;
			}

			try
			{
				var farm = Farm.Build(dataFolder ?? Path.Combine(Farm.RepositoryRoot, "006_SlamCmsDemo", "src", "Web", "App_Data"));
				foreach (var command in Split(list))
				{
					var job = HostJob.Find(command[0]);
					var jobArgs = command.Skip(1).Select(a => a.Split(new[] { '=' }, 2))
						.ToDictionary(p => p[0], p => p.Length > 1 ? p[1] : "", StringComparer.OrdinalIgnoreCase);
					Console.WriteLine("== {0}", string.Join(" ", command));
					Console.WriteLine(job.Run(farm, jobArgs));
				}
				return 0;
			}
			catch (Exception e)
			{
				Console.Error.WriteLine(e);
				return 2;
			}
		}

		private static IEnumerable<List<string>> Split(IList<string> args)
		{
			var command = new List<string>();
			foreach (var arg in args)
			{
				if (arg == "+")
				{
					if (command.Count > 0)
						yield return command;
					command = new List<string>();
				}
				else
				{
					command.Add(arg);
				}
			}
			if (command.Count > 0)
				yield return command;
		}
	}
}
