using System;
using Microsoft.SharePoint;
using Slam.FieldTypes;
using SlamCms.Stubs.SqlServer;

namespace SharePointHost
{
	/// <summary>
	/// The content lists SLAM copies (slam.config's types), with the ids of the demo database's
	/// [SLAM].[Site] and [SLAM].[List] rows so that their items show in the demo's zone, and SLAM
	/// activated on them as its activation leaves a list: the SLAM ID field and the "SLAM ..."
	/// receivers; Articles and Faqs have a "Feature On" field for tags and feature locations, Articles
	/// a Tags lookup; Documents and Events hold the demo's Download and Event types. Code
	/// asking for SQL Server's client by name gets the stand-in.
	/// </summary>
	public partial class Farm
	{
		public SPList Articles { get; private set; }
		public SPList Faqs { get; private set; }
		public SPList Tags { get; private set; }

		partial void BuildContent()
		{
			SqlServerProviderFactory.Register("System.Data.SqlClient");
			Site.ID = new Guid("5c000000-0000-4000-8000-000000000001");
			KnowledgeCenter.ID = new Guid("51000000-0000-4000-8000-000000000001");
			Events.ID = new Guid("51000000-0000-4000-8000-000000000002");
			Articles = ContentList(KnowledgeCenter, "Articles", "1a000000-0000-4000-8000-000000000001", "Description", "PageContent", "ThumbnailImageUrl");
			Faqs = ContentList(KnowledgeCenter, "Faqs", "1a000000-0000-4000-8000-000000000003", "Answer", "ThumbnailImageUrl");
			// Tags and feature locations the profile copies (the tagging UI's FeatureOnTagField control,
			// not in this project, writes "##id;title;level;Tag|FeatureLocation##...").
			foreach (var list in new[] { Articles, Faqs })
			{
				list.Fields.Add(new SlamField(list.Fields, "Feature On"));
				var featureOn = (SlamField)list.Fields.GetField("Feature On");
				featureOn.UserControl = "FeatureOnTagField";
				featureOn.Update();
			}
			// The article's tags (slam.config's ContentItemTag association): ids of GlobalSettings' Tags items.
			Articles.Fields.AddFieldAsXml("<Field Type=\"LookupMulti\" DisplayName=\"Tags\" Name=\"Tags\" Mult=\"TRUE\" List=\"" + GlobalSettings.Lists["Tags"].ID.ToString("B") + "\" ShowField=\"Title\" />");
			// The demo's Download (the Documents library, SLAM's receivers already on) and Event types;
			// the calendar's fields by SharePoint's internal names.
			ContentFields(KnowledgeCenter.Lists["Documents"], "1a000000-0000-4000-8000-000000000002", "Description", "ThumbnailImageUrl");
			var events = ContentList(Events, "Events", "1a000000-0000-4000-8000-000000000004", "Description", "PageContent", "ThumbnailImageUrl", "Location", "RecurrenceData");
			foreach (var field in new[] { "EventDate", "EndDate", "EventType", "fAllDayEvent", "fRecurrence", "RecurrenceID", "MasterSeriesItemID" })
				events.Fields.Add(field, SPFieldType.Text, false);
			Tags = ContentList(KnowledgeCenter, "Tags", "1a000000-0000-4000-8000-000000000005", "Identifier");
			Tags.Fields.Add("HideInTagMenu", SPFieldType.Boolean, false);
			var tag = new SPContentType(RootWeb.ContentTypes["Item"], RootWeb.ContentTypes, "Tag");
			RootWeb.ContentTypes.Add(tag);
			Tags.ContentTypes.Add(tag);
		}

		// A moderated, versioned list with Note fields, activated for SLAM.
		static SPList ContentList(SPWeb web, string title, string id, params string[] fields)
		{
			var list = ContentFields(web.Lists[web.Lists.Add(title, "", SPListTemplateType.GenericList)], id, fields);
			ActivateSlam(list);
			list.Update();
			return list;
		}

		static SPList ContentFields(SPList list, string id, params string[] fields)
		{
			list.ID = new Guid(id);
			list.EnableModeration = list.EnableVersioning = true;
			foreach (var field in fields)
				list.Fields.Add(field, SPFieldType.Note, false);
			list.Fields.Add("SLAM ID", SPFieldType.Text, false);
			return list;
		}
	}
}
