// Stand-in for SharePoint 2010's SPLimitedWebPartManager (Microsoft.SharePoint.WebPartPages): the web parts of a
// page (SPFile), each with its zone and index, kept with the file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI.WebControls.WebParts;

namespace Microsoft.SharePoint.WebPartPages
{
	public class SPLimitedWebPartManager : IDisposable
	{
		internal class Entry
		{
			public WebPart Part;
			public string ZoneId;
			public int ZoneIndex;
		}

		readonly SPFile file;

		internal SPLimitedWebPartManager(SPFile file) { this.file = file; }

		public SPLimitedWebPartCollection WebParts
		{
			get { return new SPLimitedWebPartCollection(file.webParts.OrderBy(e => e.ZoneId).ThenBy(e => e.ZoneIndex).Select(e => e.Part)); }
		}

		public void AddWebPart(WebPart webPart, string zoneId, int zoneIndex)
		{
			if (!file.Exists) throw new SPException("The page " + file.Url + " does not exist.");
			if (string.IsNullOrEmpty(webPart.ID)) webPart.ID = "g_" + Guid.NewGuid().ToString().Replace('-', '_');
			file.webParts.Add(new Entry { Part = webPart, ZoneId = zoneId, ZoneIndex = zoneIndex });
		}

		public string GetZoneID(WebPart webPart)
		{
			var e = file.webParts.FirstOrDefault(x => x.Part == webPart);
			return e == null ? null : e.ZoneId;
		}

		public void DeleteWebPart(WebPart webPart) { file.webParts.RemoveAll(x => x.Part == webPart); }
		public void Dispose() { }
	}

	public class SPLimitedWebPartCollection : IEnumerable
	{
		readonly List<WebPart> parts;
		internal SPLimitedWebPartCollection(IEnumerable<WebPart> parts) { this.parts = parts.ToList(); }
		public int Count { get { return parts.Count; } }
		public WebPart this[int index] { get { return parts[index]; } }
		public IEnumerator GetEnumerator() { return parts.GetEnumerator(); }
	}
}
