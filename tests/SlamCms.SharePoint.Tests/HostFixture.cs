using System;
using System.IO;
using SharePointHost;
using Xunit;

namespace SlamCms.SharePoint.Tests
{
	/// <summary>
	/// One example farm for the whole run (the SharePoint stand-in keeps its site collections per
	/// process), over a content database created afresh in the tests' folder.
	/// </summary>
	public class HostFixture
	{
		private static readonly object Lock = new object();
		private static Farm _farm;

		public Farm Farm
		{
			get
			{
				lock (Lock)
				{
					if (_farm == null)
					{
						var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sharepoint-data");
						var database = Path.Combine(folder, Farm.DatabaseFileName);
						if (File.Exists(database))
							File.Delete(database);
						_farm = Farm.Build(folder);
					}
					return _farm;
				}
			}
		}
	}

	[CollectionDefinition("Host")]
	public class HostCollection : ICollectionFixture<HostFixture>
	{
	}
}
