// Stand-in for SharePoint 2010's SPMonitoredScope and SPHttpUtility (Microsoft.SharePoint.Utilities), and SPResource
// (Microsoft.SharePoint). A monitored scope times its block and writes it to Trace.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Web;

namespace Microsoft.SharePoint.Utilities
{
	public sealed class SPMonitoredScope : IDisposable
	{
		readonly Stopwatch watch = Stopwatch.StartNew();

		public SPMonitoredScope(string name) { Name = name; }

		public string Name { get; private set; }

		public void Dispose()
		{
			watch.Stop();
			Trace.WriteLine("SPMonitoredScope " + Name + ": " + watch.ElapsedMilliseconds + " ms");
		}
	}

	public static class SPHttpUtility
	{
		// Encodes a value for a URL query string (spaces as %20, as SharePoint does).
		public static string UrlKeyValueEncode(string keyOrValueToEncode)
		{
			return keyOrValueToEncode == null ? null : Uri.EscapeDataString(keyOrValueToEncode);
		}

	}
}

namespace Microsoft.SharePoint
{
	public static class SPResource
	{
		static readonly Dictionary<string, string> strings = new Dictionary<string, string>
		{
			{ "MissingRequiredField", "You must specify a value for this required field." }
		};

		public static string GetString(string strResourceName, params object[] values)
		{
			string s;
			if (!strings.TryGetValue(strResourceName, out s)) s = strResourceName;
			return values == null || values.Length == 0 ? s : string.Format(s, values);
		}
	}
}
