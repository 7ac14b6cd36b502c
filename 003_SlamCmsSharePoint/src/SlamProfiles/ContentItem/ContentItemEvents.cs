/*
 * Mirrors SharePoint list item create, update and delete events into SQL tables under a given
 * schema. These tables are a shared ContentItem table, a per-type content table, association
 * tables, an attachment table, and feature-on-tag and feature-location link tables. Each entry
 * point reads the ambient SlamItemContext (TypeName, ProcessedByContentType) and looks up
 * configuration keyed by the list ID, or by an empty string when items are processed by content
 * type. It creates any missing table lazily, writes the rows, then calls the configured
 * clear-cache URLs and invalidates the SlamCmsContext query cache. Every exception inside the main
 * body is logged and turns the result into false, and the closing LogEvent runs either way.
 */
#region Namespaces

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using Microsoft.SharePoint;
using Slam;
using Slam.Configuration;
using Slam.Data;
using Slam.FieldTypes;
using Slam.Logging;
using Slam.SharePoint;
using SlamCms.SharePoint.Core;
using SlamCms.SharePoint.SlamProfiles.ContentItem.Data;
using SlamCms.SharePoint.SlamProfiles.ContentItem.Services;
using SlamCms.SharePoint.Tagging.Services;

#endregion


namespace SlamCms.SharePoint.SlamProfiles.ContentItem
{
    /// <summary>
    /// Stateless entry points. Callers must set SlamItemContext.TypeName and ProcessedByContentType
    /// before calling, because every configuration lookup and log label here is built from them.
    /// </summary>
    internal static class ContentItemEvents
    {

        
		/// <summary>
		/// Writes a new item's rows: first the shared ContentItem row, then, unless the type is
		/// ContentItemOnly, the per-type row with its associations and attachments, then
		/// feature-on-tag and feature-location links, and finally cache clearing. Returns true on
		/// success and false if anything in the main body throws.
		/// </summary>
		internal static bool Create(SPListItem listItem, IDataServices dataServices, IConfigurationManager configuration, ILogger logger, DataService contentItemDataService, string dataSchema, string eventPrefix)
		{

			// Stays false unless a branch below explicitly succeeds. The outer catch also resets
			// it to false.
			var success = false;

			// Starts empty so that if reading the content type name throws (the exception is
			// swallowed below), the wiki check fails and the item is processed normally.
			var itemContentName = "";

			try
			{

				itemContentName = listItem.ContentType.Name.ToLower();
			
			}
			catch
			{ }

			// Matches on a substring of the lower-cased name, so a content type named "Wiki Page"
			// becomes "wiki page" and is skipped. It returns true with no database writes and no
			// LogEvent.
			if (itemContentName.Contains("wiki"))
			{

				success = true;

			}
			else
			{

				var web = listItem.Web;

				var list = listItem.ParentList;

				try
				{

					var typeName = SlamItemContext.TypeName;

					// Shared prefix for every log message in this call: the type name, the list
					// title, and the item's title and unique id.
					var fullConfigurationLabel = typeName + Environment.NewLine + " List: " + list.Title + Environment.NewLine + "ListItem: " + listItem.GetTitle() + ", " + listItem.GetUniqueId();

					// The first argument is the mapping key. It is "" when items are grouped by
					// content type, so the type alone selects the mapping, and otherwise it is the
					// list's ID string. The same ternary repeats for every configuration lookup in
					// this file.
					var tableName = configuration.DataMapping.GetTypeAttribute(((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), typeName, "TableName");
							
					// With no TableName attribute configured, the type name itself becomes the
					// table name. GetTableName later strips its non-word characters.
					if (String.IsNullOrEmpty(tableName))
					{

						tableName = typeName;

					}

					// The Front-End Url and status fields must exist, on the content type or on
					// the list, before SetPublishingStatus runs and before "Front-End Url" is
					// assigned further down.
					if (SlamItemContext.ProcessedByContentType)
					{

						listItem.EnsureFrontEndUrlContentTypeField(listItem.ContentType);

						listItem.EnsureStatusContentTypeField(listItem.ContentType);

					}
					else
					{
						
						listItem.EnsureFrontEndUrlListField();

						listItem.EnsureStatusListField();
						
					}

					listItem.SetPublishingStatus();

					// Site-relative path with its leading slashes removed, for example
					// "/sites/news" becomes "sites/news" and a root site "/" becomes "". This path
					// selects the configured content item type.
					var virtualPath = listItem.Web.Site.ServerRelativeUrl.TrimStart(new[] { '/' });

					logger.LogMessage("Information", "ContentItem " + eventPrefix + " Start - " + fullConfigurationLabel);

					
					// Profile settings come from the "ContentItem" configuration section. They
					// supply the content item type, the shared column list, the per-type shared
					// fields and the clear-cache URLs.
					var contentItemProfile = configuration.GetSection<ContentItemProfileSection>("ContentItem");

					var contentItemConfiguredType = contentItemProfile.GetContentItemConfiguredType(virtualPath, ((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), typeName);

					var contentItemProfileFields = contentItemProfile.GetContentItemFields().ToList();

					var contentItemTypeFields = contentItemProfile.GetTypeContentItemFields(virtualPath, ((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), SlamItemContext.TypeName);

					var outputFields = configuration.DataMapping.GetTypeFields(((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), typeName).ToList();

					// The ContentItem table is created on first use. If the User table is missing
					// as well, it is created before the ContentItem table.
					if (!contentItemDataService.VerifyContentItemTableExists(dataSchema))
					{
						if (!contentItemDataService.VerifyTableExists(dataSchema, "User"))
						{

							contentItemDataService.CreateUserTable(dataSchema);
						
						}
						

						logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Create ContentItem Table - " + fullConfigurationLabel);

						contentItemDataService.CreateContentItemTable(dataSchema, contentItemProfileFields);

					}

					// Create the content item hashtable
					var contentItemValues = ContentItemServices.GetContentItemFieldValues(listItem, contentItemProfile, contentItemConfiguredType, contentItemProfileFields, contentItemTypeFields, outputFields, contentItemDataService, dataSchema);

					// Fix the Container DIV so that it is proper
					contentItemValues.StripContainerDivFromValues();

					// Create always inserts the shared row. Update instead tries an update first
					// and falls back to an insert.
					logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Insert ContentItem - " + fullConfigurationLabel);

					contentItemDataService.InsertContentItem(dataSchema, contentItemValues);

					// Lets the item be written back outside a validated form post.
					// SystemUpdate(false) then saves the computed Front-End Url without creating a
					// new list item version.
					web.AllowUnsafeUpdates = true;

					listItem["Front-End Url"] = listItem.FormatFrontEndUrl(contentItemConfiguredType.FrontEndUrl, contentItemConfiguredType);
					

					listItem.SystemUpdate(false);

					// ContentItemOnly types stop after the shared row: no per-type table,
					// associations or attachments. The tag tables and cache clearing below still
					// run for them.
					if (!contentItemConfiguredType.ContentItemOnly)
					{
						
						logger.LogMessage("Information", eventPrefix + " Start - " + fullConfigurationLabel);

						// Drops output fields that the type already stores in the ContentItem
						// table, plus the ListID field. The i-- re-checks the slot that the
						// removal shifted into. Example: for [A, ListID, B], removing index 1 puts
						// B there, i returns to 0, and the loop increment brings it back to 1 to
						// test B.
						for (var i = 0; i < outputFields.Count; i++)
						{
							if (contentItemTypeFields.FirstOrDefault(f => f.Name == outputFields[i].Name) != null || outputFields[i].Name == "ListID")
							{

								outputFields.RemoveAt(i);

								i--;

							}
						}

						// Declared outside the try so that the attachment block further down can
						// read the key value from whichever attempt last filled it.
						var fieldValues = new Hashtable();
						
						try
						{

							// Both the existence check and the writes use the stripped table name,
							// for example "News Article" becomes "NewsArticle". A table that
							// already exists is handed to UpdateContentTable with the current
							// outputFields.
							if (!contentItemDataService.VerifyTableExists(dataSchema, GetTableName(tableName)))
							{

								contentItemDataService.CreateContentTable(dataSchema, GetTableName(tableName), outputFields);

							}
							else
							{

								contentItemDataService.UpdateContentTable(dataSchema, GetTableName(tableName), outputFields);
							
							}

							fieldValues = listItem.GetFieldValues(outputFields);

							fieldValues.StripContainerDivFromValues();
							
							contentItemDataService.InsertItem(dataSchema, GetTableName(tableName), fieldValues);


						}
                        // If there is a SQL violation, reslam the items and try again
						catch (SqlException)
						{

							logger.LogMessage("Information", eventPrefix + " Failed, re-slamming associated items and trying again - " + fullConfigurationLabel);

							listItem.EnsureSlamAssociations(outputFields, true);

							fieldValues = listItem.GetFieldValues(outputFields);

							fieldValues.StripContainerDivFromValues();

							contentItemDataService.InsertItem(dataSchema, GetTableName(tableName), fieldValues);

						}
						

						logger.LogMessage("Information", eventPrefix + " Complete - " + fullConfigurationLabel);

						logger.LogMessage("Information", eventPrefix + " Associations - " + fullConfigurationLabel);

						// The type's associations are ensured with the flag false, the same flag
						// used by the non-retry path in Update.
						var typeAssociations = configuration.DataMapping.GetTypeAssociations(((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), typeName);

						listItem.EnsureSlamAssociations(typeAssociations.Cast<Field>().ToList(), false);

						logger.LogMessage("Information", eventPrefix + " Associations Complete - " + fullConfigurationLabel);

						// The attachment table is optional per type. When it is configured, each
						// attachment becomes one row keyed by the first remaining output field.
						var attachmentTableName = configuration.DataMapping.GetTypeAttribute(((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), typeName, "AttachmentTableName");

						if (!string.IsNullOrEmpty(attachmentTableName))
						{

							logger.LogMessage("Information", eventPrefix + " Attachments - " + fullConfigurationLabel);

							var f = outputFields[0];

							var fieldName = f.Name;

							if (f is SqlMappedField)
							{

								// A SqlMappedField with a non-empty Column uses that column name
								// as the key. Otherwise the field name is used. The same name
								// indexes fieldValues to fetch the key value.
								fieldName = String.IsNullOrEmpty((f as SqlMappedField).Column) ? fieldName : (f as SqlMappedField).Column;

							}

							// Removing the web URL from the attachment URL prefix leaves a
							// web-relative folder path. Each file name is appended to it to form
							// FileUrl.
							var filePath = listItem.Attachments.UrlPrefix.Replace(web.Url, "");

							foreach (string t in listItem.Attachments)
							{

								var attachmentValues = new Hashtable();

								attachmentValues.Add(fieldName, fieldValues[fieldName]);

								attachmentValues.Add("FileUrl", filePath + t);

								dataServices.Insert(attachmentTableName, attachmentValues, true, GetTableName(tableName));

							}

							logger.LogMessage("Information", eventPrefix + " Attachments Complete - " + fullConfigurationLabel);

						}

						success = true;

					}
					else
					{

						success = true;
						
					}

                    logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Create Tag Associations - " + fullConfigurationLabel);

                    // Link tables are created from the profile's association field definitions
                    // when absent. Unlike Update, nothing is deleted first, because a new item has
                    // no existing links.
                    if (!contentItemDataService.VerifyContentItemFeatureOnTagTableExists(dataSchema))
                    {

                        logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Create Content Item Feature On Tag Table - " + fullConfigurationLabel);

                        var contentItemTagProfileField = contentItemProfile.GetContentItemFeatureOnTagAssociationField();

                        contentItemDataService.CreateContentItemFeatureOnTagTable(dataSchema, contentItemTagProfileField.AssociationName, contentItemTagProfileField.FirstAssociatedTypeTableName, contentItemTagProfileField.FirstAssociatedTypeIdColumn, contentItemTagProfileField.FirstAssociatedTypeIdSqlType, contentItemTagProfileField.FirstAssociatedTypeIdSourceColumn, contentItemTagProfileField.SecondAssociatedTypeTableName, contentItemTagProfileField.SecondAssociatedTypeIdColumn, contentItemTagProfileField.SecondAssociatedTypeIdSqlType, contentItemTagProfileField.SecondAssociatedTypeIdSourceColumn);

                    }

                    if (!contentItemDataService.VerifyContentItemFeatureLocationTableExists(dataSchema))
                    {


                        logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Create Content Item Feature Location Table - " + fullConfigurationLabel);

                        var contentItemTagProfileField = contentItemProfile.GetContentItemFeatureLocationAssociationField();

                        contentItemDataService.CreateContentItemFeatureLocationTable(dataSchema, contentItemTagProfileField.AssociationName, contentItemTagProfileField.FirstAssociatedTypeTableName, contentItemTagProfileField.FirstAssociatedTypeIdColumn, contentItemTagProfileField.FirstAssociatedTypeIdSqlType, contentItemTagProfileField.FirstAssociatedTypeIdSourceColumn, contentItemTagProfileField.SecondAssociatedTypeTableName, contentItemTagProfileField.SecondAssociatedTypeIdColumn, contentItemTagProfileField.SecondAssociatedTypeIdSqlType, contentItemTagProfileField.SecondAssociatedTypeIdSourceColumn);


                    }

					

                    // Records tag ids already inserted during this call, so a tag that appears in
                    // several fields or twice in one value gets a single feature-on-tag row.
                    // Feature-location entries are not tracked and are inserted once per
                    // occurrence.
                    var tags = new List<string>();


					foreach (SPField field in listItem.Fields)
					{

						// Only SLAM fields on an item that has a unique id are examined, and only
						// those with a value whose UserControl names FeatureOnTagField are parsed.
						if (field is SlamField && listItem.GetUniqueId() != null)
						{

							var slamField = (SlamField)field;

							if (listItem[slamField.Id] != null )
							{
								if (slamField.UserControl.Contains("FeatureOnTagField"))
								{

									// The raw value is read by the field's Title and split into
									// entries. Each entry carries an Id, a FeatureLevel and a Type
									// of Tag or location.
									var featureOnTags = FeatureOnTagFieldServices.ParseFeatureOnTagValue((string)listItem[slamField.Title]);

									foreach (var featureOnTag in featureOnTags)
									{

										if (featureOnTag.Type == FeatureType.Tag)
										{

											if (!tags.Contains(featureOnTag.Id))
											{
                                                                                      
												logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Content Item Feature On Tag Association - From: " + listItem.GetUniqueId() + " To: " + featureOnTag.Id);

                                                // FeatureLevel goes through Int32.Parse, so a
                                                // non-numeric level throws. That sends control to
                                                // the outer catch after the content rows are already
                                                // written, and the result is false.
                                                contentItemDataService.InsertContentItemFeatureOnTagItem(dataSchema, listItem.GetUniqueId().ToString(), featureOnTag.Id, Int32.Parse(featureOnTag.FeatureLevel));

												tags.Add(featureOnTag.Id);

											}

										}
										else
										{

											logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Content Item Feature Feature Location Association - From: " + listItem.GetUniqueId() + " To: " + featureOnTag.Id);

											contentItemDataService.InsertContentItemFeatureLocationItem(dataSchema, listItem.GetUniqueId().ToString(), featureOnTag.Id, Int32.Parse(featureOnTag.FeatureLevel));

										}

									}

								}

							}

						}

					}


					logger.LogMessage("Information", eventPrefix + " Calling Clear Cache URLs - " + fullConfigurationLabel);

					var clearCacheUrls = contentItemProfile.GetClearCacheUrls();


					// Each clear-cache call targets the configured URL with one trailing slash
					// trimmed, then "/" plus this item's unique id.
					var url = Convert.ToString(listItem.GetUniqueId());


                    foreach (var clearCacheUrl in clearCacheUrls)
                        {

                            ContentItemServices.ExecuteClearCacheUrl(clearCacheUrl.Url.TrimEnd('/') + "/" + url, clearCacheUrl.Uri, clearCacheUrl.AuthType, clearCacheUrl.UserName, clearCacheUrl.Password, clearCacheUrl.Domain);

                        }
 
								
					// A failure while invalidating the query cache is logged only. It does not
					// change success.
					try
					{

						if (SlamCmsContext.Data != null)
						{

							SlamCmsContext.Data.Cache.InvalidateQueries();

						}
					}
					catch (Exception ex)
					{

						logger.LogMessage("Exception", ex.ToString());

					}

					logger.LogMessage("Information", "ContentItem " + eventPrefix + " Complete - " + fullConfigurationLabel);

				}
				catch (Exception ex)
				{

					// Any failure above is logged and reported as false. Rows already written
					// earlier in this call are left in place.
					logger.LogMessage("Exception", ex.ToString());

					success = false;

				}

				// Runs for every non-wiki item, whether it succeeded or failed.
				logger.LogEvent("Create", SlamItemContext.TypeName, "List: " + list.Title + Environment.NewLine + "ListItem: " + listItem.GetTitle() + ", " + listItem.GetUniqueId());

			}

			return success;

		}

		

        /// <summary>
        /// Removes every non-word character and whitespace so that the type name can serve as a SQL
        /// table name. Example: "Press-Release Item" becomes "PressReleaseItem".
        /// </summary>
        private static String GetTableName(string typeName)
        {

            return Regex.Replace(typeName, "[\\W\\s]", "");

        }



        /// <summary>
        /// Removes an item's rows in this order: its association rows, attachment rows and per-type
        /// row (unless the type is ContentItemOnly), then its tag, feature-location and
        /// feature-on-tag rows, then the shared ContentItem row, followed by cache clearing.
        /// Returns false if anything in the main body throws.
        /// </summary>
        internal static bool Delete(SPListItem listItem, IDataServices dataServices, IConfigurationManager configuration, ILogger logger, DataService contentItemDataService, string dataSchema, string eventPrefix)
		{

			var success = false;

			var web = listItem.Web;

			var list = listItem.ParentList;

			try
			{

				var typeName = SlamItemContext.TypeName;
					
				var fullConfigurationLabel = typeName + Environment.NewLine + " List: " + list.Title + Environment.NewLine + "ListItem: " + listItem.GetTitle() + ", " + listItem.GetUniqueId();

				var tableName = configuration.DataMapping.GetTypeAttribute(((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), typeName, "TableName");
							
				if (String.IsNullOrEmpty(tableName))
				{

					tableName = typeName;

				}

				listItem.SetPublishingStatus();

			    // The unique id as a string is the key for every delete and for the clear-cache
			    // URLs below.
			    var itemUniqueId = Convert.ToString(listItem.GetUniqueId());

			    var virtualPath = listItem.Web.Site.ServerRelativeUrl.TrimStart(new[] { '/' });

				logger.LogMessage("Information", "ContentItem " + eventPrefix + " Start - " + fullConfigurationLabel);
					
				var contentItemProfile = configuration.GetSection<ContentItemProfileSection>("ContentItem");

				var contentItemConfiguredType = contentItemProfile.GetContentItemConfiguredType(virtualPath, ((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), typeName);

				if (!contentItemConfiguredType.ContentItemOnly)
				{


					logger.LogMessage("Information", eventPrefix + " Associations - " + fullConfigurationLabel);

					var associations = new List<string>();

					var typeAssociations = configuration.DataMapping.GetTypeAssociations(((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), typeName);

					foreach (var association in typeAssociations)
					{

						// An association is cleared only if it is named, is a
						// SqlMappedAssociationField, and the item has a field whose Title or
						// InternalName matches the association name, ignoring case.
						if (!string.IsNullOrEmpty(association.AssociationName) &&
							association is SqlMappedAssociationField &&
							listItem.Fields.Cast<SPField>().Where(f => f.Title.Equals(association.Name, StringComparison.CurrentCultureIgnoreCase) || f.InternalName.Equals(association.Name, StringComparison.CurrentCultureIgnoreCase)).FirstOrDefault() != null)
						{

							var associationField = (SqlMappedAssociationField)association;

							// Several fields can share one association table. The list makes each
							// association name get a single DeleteAllAssociations call.
							if (!associations.Contains(association.AssociationName))
							{

								logger.LogMessage("Information", eventPrefix + " Associations - For: " + tableName + " Type: " + association.AssociationName);

								dataServices.DeleteAllAssociations(association.AssociationName, associationField.FirstAssociatedTypeIdColumn, itemUniqueId);

								associations.Add(association.AssociationName);

							}

						}

					}

					logger.LogMessage("Information", eventPrefix + " Associations Complete - " + fullConfigurationLabel);

					var attachmentTableName = configuration.DataMapping.GetTypeAttribute(((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), typeName, "AttachmentTableName");
					if (!string.IsNullOrEmpty(attachmentTableName))
					{

						logger.LogMessage("Information", eventPrefix + " Attachments - " + fullConfigurationLabel);

						var outputFields = configuration.DataMapping.GetTypeFields(((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), typeName).ToList();

						var f = outputFields[0];

						var fieldName = f.Name;

						if (f is SqlMappedField)
						{

							fieldName = String.IsNullOrEmpty((f as SqlMappedField).Column) ? fieldName : (f as SqlMappedField).Column;

						}

						// Attachment rows are removed by the item's unique id, matched against the
						// key column worked out just above.
						dataServices.Delete(attachmentTableName, Convert.ToString(listItem.GetUniqueId()), true, fieldName);


						logger.LogMessage("Information", eventPrefix + " Attachments Complete - " + fullConfigurationLabel);


					}

					logger.LogMessage("Information", eventPrefix + " Start - " + fullConfigurationLabel);

					dataServices.Delete(tableName, itemUniqueId);

					logger.LogMessage("Information", eventPrefix + " Complete - " + fullConfigurationLabel);

					success = true;


				}
                else
                {

                    success = true;


                }

                logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Delete Tag Associations - " + fullConfigurationLabel);


                // Each link table is cleared only when it exists and the id is non-empty, so an
                // item without an id leaves these tables untouched.
                if (contentItemDataService.VerifyContentItemTagTableExists(dataSchema) && !string.IsNullOrEmpty(itemUniqueId))
                {

                    logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Delete ContentItem Tags for Item - " + itemUniqueId);

                    contentItemDataService.DeleteContentItems(dataSchema, "ContentItemTag", itemUniqueId);

                }

                if (contentItemDataService.VerifyContentItemFeatureLocationTableExists(dataSchema) && !string.IsNullOrEmpty(itemUniqueId))
                {

                    logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Delete ContentItem Feature Locations for Item - " + itemUniqueId);

                    contentItemDataService.DeleteContentItems(dataSchema, "ContentItemFeatureLocation", itemUniqueId);

                }

                if (contentItemDataService.VerifyContentItemFeatureOnTagTableExists(dataSchema) && !string.IsNullOrEmpty(itemUniqueId))
                {

                    logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Delete ContentItem Feature On Tags for Item - " + itemUniqueId);

                    contentItemDataService.DeleteContentItems(dataSchema, "ContentItemFeatureOnTag", itemUniqueId);

                }


				logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Delete Start - " + fullConfigurationLabel);

				// When the ContentItem table does not exist yet, there is no row to delete. The
				// table (and the User table, if missing) is created instead, so that later events
				// find it in place.
				if (!contentItemDataService.VerifyContentItemTableExists(dataSchema))
				{
					if (!contentItemDataService.VerifyTableExists(dataSchema, "User"))
					{

						contentItemDataService.CreateUserTable(dataSchema);

					}

					logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Create ContentItem Table - " + fullConfigurationLabel);

					contentItemDataService.CreateContentItemTable(dataSchema, contentItemProfile.GetContentItemFields());

				}
				else
				{

					logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Delete ContentItem - " + fullConfigurationLabel);

					contentItemDataService.DeleteContentItems(dataSchema, "ContentItem", itemUniqueId);
					
				}

				var clearCacheUrls = contentItemProfile.GetClearCacheUrls();
						
				// Notifies each configured cache endpoint about the deleted item's id, using the
				// same URL form as Create.
				foreach (var clearCacheUrl in clearCacheUrls)
				{

					ContentItemServices.ExecuteClearCacheUrl(clearCacheUrl.Url.TrimEnd('/') + "/" + itemUniqueId, clearCacheUrl.Uri, clearCacheUrl.AuthType, clearCacheUrl.UserName, clearCacheUrl.Password, clearCacheUrl.Domain);

				}

				try
				{

					if (SlamCmsContext.Data != null)
					{

						SlamCmsContext.Data.Cache.InvalidateQueries();

					}
				}
				catch (Exception ex)
				{

					logger.LogMessage("Exception", ex.ToString());

				}

			}
			catch (Exception ex)
			{

				logger.LogMessage("Exception", ex.ToString());

				success = false;

			}

			// Logged after both success and failure.
			logger.LogEvent("Delete", SlamItemContext.TypeName, "List: " + list.Title + Environment.NewLine + "ListItem: " + listItem.GetTitle() + ", " + listItem.GetUniqueId());

			return success;

		}


		/// <summary>
		/// Re-syncs an item's rows. When commitItemChanges is true, it also adjusts the item's own
		/// SLAM ID, status fields and Front-End Url and saves them back. The recursive call for a
		/// dummy live item passes false, so that call writes database rows only.
		/// </summary>
		internal static bool Update(SPListItem listItem, IDataServices dataServices, IConfigurationManager configuration, ILogger logger, DataService contentItemDataService, string dataSchema, string eventPrefix, bool commitItemChanges)
		{

			var success = false;

			var web = listItem.Web;

			var list = listItem.ParentList;

			
			try
			{

				var typeName = SlamItemContext.TypeName;

				var fullConfigurationLabel = typeName + Environment.NewLine + " List: " + list.Title + Environment.NewLine + "ListItem: " + listItem.GetTitle() + ", " + listItem.GetUniqueId();

				logger.LogMessage("Information", eventPrefix + " Start - " + fullConfigurationLabel);

				var tableName = configuration.DataMapping.GetTypeAttribute(((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), typeName, "TableName");
							
				if (String.IsNullOrEmpty(tableName))
				{

					tableName = typeName;

				}

				// The status is read once here. It decides both the SLAM ID suffix and, at the
				// end, whether a missing live row has to be produced.
				var publishStatus = listItem.GetPublishingStatus();

				var listItemUniqueId = Convert.ToString(listItem.GetUniqueId());

				if (commitItemChanges)
				{

					// On a moderated, versioned list, a non-live edit of an item that already has
					// a published version is stored under the id with "-p" appended, so the draft
					// does not overwrite the live row. Every "-p" is removed before one is
					// appended, so "abc-p" stays "abc-p" rather than becoming "abc-p-p".
					if (list.EnableModeration && list.EnableVersioning && listItem.HasPublishedVersion && publishStatus != ContentItemStatus.Live.Name)
					{

						listItemUniqueId = (Regex.Replace(listItemUniqueId , "-p", "") + "-p");

						listItem["SLAM ID"] = listItemUniqueId;

						web.AllowUnsafeUpdates = true;

						listItem.SystemUpdate(false);

					}
					else if (list.EnableModeration && list.EnableVersioning && publishStatus == ContentItemStatus.Live.Name)
					{

						listItemUniqueId = (Regex.Replace(listItemUniqueId, "-p", ""));

						listItem["SLAM ID"] = listItemUniqueId;

						web.AllowUnsafeUpdates = true;

						listItem.SystemUpdate(false);

					}


				}

				// The live version id is recorded whenever versioning is on and the item is live,
				// whether or not moderation is enabled.
				if (commitItemChanges && list.EnableVersioning && publishStatus == ContentItemStatus.Live.Name)
				{

					listItem.SetLiveVersionId();

				}





				// Everything from here on uses listItemUniqueId, so draft data lands under the
				// "-p" id and live data under the plain id.
				var virtualPath = listItem.Web.Site.ServerRelativeUrl.TrimStart(new[] { '/' });

				logger.LogMessage("Information", "ContentItem " + eventPrefix + " Start - " + fullConfigurationLabel);

				var contentItemProfile = configuration.GetSection<ContentItemProfileSection>("ContentItem");

				var contentItemConfiguredType = contentItemProfile.GetContentItemConfiguredType(virtualPath, ((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), typeName);

				var contentItemProfileFields = contentItemProfile.GetContentItemFields().ToList();

				var contentItemTypeFields = contentItemProfile.GetTypeContentItemFields(virtualPath, ((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), SlamItemContext.TypeName);

				var outputFields = configuration.DataMapping.GetTypeFields(((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), typeName).ToList();

				// Same lazy creation as in Create: the User table is ensured first, then the
				// ContentItem table.
				if (!contentItemDataService.VerifyContentItemTableExists(dataSchema))
				{
					if (!contentItemDataService.VerifyTableExists(dataSchema, "User"))
					{

						contentItemDataService.CreateUserTable(dataSchema);

					}

					logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Create ContentItem Table - " + fullConfigurationLabel);

					contentItemDataService.CreateContentItemTable(dataSchema, contentItemProfileFields);

				}


				if (commitItemChanges)
				{

					// Ensure proper url for published ungrouped by content type
					if (SlamItemContext.ProcessedByContentType)
					{

						listItem.EnsureFrontEndUrlContentTypeField(listItem.ContentType);

						listItem.EnsureStatusContentTypeField(listItem.ContentType);

					}
					else
					{

						listItem.EnsureFrontEndUrlListField();

						listItem.EnsureStatusListField();

					}

				}


				// Create the content item hashtable
				var contentItemValues = ContentItemServices.GetContentItemFieldValues(listItem, contentItemProfile, contentItemConfiguredType, contentItemProfileFields, contentItemTypeFields, outputFields, contentItemDataService, dataSchema);

				// Fix the Container DIV so that it is proper
				contentItemValues.StripContainerDivFromValues();

				logger.LogMessage("Information", "ContentItem CT Update - Update ContentItem - " + fullConfigurationLabel);

				// UpdateContentItem returning false is taken to mean no row matched, and the
				// values are inserted instead. This keeps the shared row an upsert.
				if (!contentItemDataService.UpdateContentItem(dataSchema, listItemUniqueId, contentItemValues))
				{

					logger.LogMessage("Information", "ContentItem CT Update - Insert ContentItem - " + fullConfigurationLabel);

					contentItemDataService.InsertContentItem(dataSchema, contentItemValues);

				}

				if (commitItemChanges)
				{

					// The item is saved again only when the stored Front-End Url is missing or
					// differs from the freshly formatted one, so an unchanged URL causes no extra
					// SystemUpdate.
					if (listItem["Front-End Url"] == null || listItem["Front-End Url"].ToString() != listItem.FormatFrontEndUrl(contentItemConfiguredType.FrontEndUrl, contentItemConfiguredType))
					{
						web.AllowUnsafeUpdates = true;

						listItem["Front-End Url"] = listItem.FormatFrontEndUrl(contentItemConfiguredType.FrontEndUrl, contentItemConfiguredType);
					

						listItem.SystemUpdate(false);

					}

				}


				if (!contentItemConfiguredType.ContentItemOnly)
				{
					logger.LogMessage("Information", eventPrefix + " Start - " + fullConfigurationLabel);

					// Same field filtering as in Create. Shared-table fields and ListID are
					// removed, and i-- re-checks the shifted slot.
					for (var i = 0; i < outputFields.Count; i++)
					{
						if (contentItemTypeFields.FirstOrDefault(f => f.Name == outputFields[i].Name) != null || outputFields[i].Name == "ListID")
						{

							outputFields.RemoveAt(i);

							i--;

						}
					}

					var fieldValues = new Hashtable();
					
					try
					{

						if (!contentItemDataService.VerifyTableExists(dataSchema, GetTableName(tableName)))
						{

							contentItemDataService.CreateContentTable(dataSchema, GetTableName(tableName), outputFields);

						}
						else
						{

							contentItemDataService.UpdateContentTable(dataSchema, GetTableName(tableName), outputFields);
							
						}

						fieldValues = listItem.GetFieldValues(outputFields);

						fieldValues.StripContainerDivFromValues();

						// Upsert of the per-type row: update by listItemUniqueId, and insert if
						// nothing matched.
						if (!contentItemDataService.UpdateItem(dataSchema, GetTableName(tableName), listItemUniqueId, fieldValues))
						{

							contentItemDataService.InsertItem(dataSchema, GetTableName(tableName), fieldValues);

						}

					}
					// If there is a SQL violation, reslam the items and try again
					catch (SqlException)
					{

						logger.LogMessage("Information", eventPrefix + " Failed, re-slamming associated items and trying again - " + fullConfigurationLabel);

						listItem.EnsureSlamAssociations(outputFields, true);

						fieldValues = listItem.GetFieldValues(outputFields);

						fieldValues.StripContainerDivFromValues();

						if (!contentItemDataService.UpdateItem(dataSchema, GetTableName(tableName), listItemUniqueId, fieldValues))
						{

							contentItemDataService.InsertItem(dataSchema, GetTableName(tableName), fieldValues);

						}

					}

					logger.LogMessage("Information", eventPrefix + " Complete - " + fullConfigurationLabel);

					var associations = new List<string>();

					logger.LogMessage("Information", eventPrefix + " Associations - " + fullConfigurationLabel);


					var typeAssociations = configuration.DataMapping.GetTypeAssociations(((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), typeName);

					// The associated items are ensured first. Then each association table's rows
					// for this item are deleted once and rebuilt from the current lookup values.
					listItem.EnsureSlamAssociations(typeAssociations.Cast<Field>().ToList(), false);


					foreach (var association in typeAssociations)
					{

						if (!string.IsNullOrEmpty(association.AssociationName) &&
							association is SqlMappedAssociationField)
						{

							var associationField = (SqlMappedAssociationField)association;

							if (!associations.Contains(association.AssociationName))
							{

								logger.LogMessage("Information", eventPrefix + " Delete Associations - For: " + tableName + " Type: " + association.AssociationName);

								dataServices.DeleteAllAssociations(association.AssociationName, associationField.FirstAssociatedTypeIdColumn, listItemUniqueId);
														
								associations.Add(association.AssociationName);

							}

							// A lookup target that still needs a SLAM update is updated before the
							// link row is written, so the row on the other side of the association
							// exists.
							foreach (var lookupListItem in listItem.GetLookupValueListItems(association.Name))
							{

								if (lookupListItem.VerifyItemRequiresSlamUpdate())
								{

									lookupListItem.SlamUpdate();

								}

								logger.LogMessage("Information", eventPrefix + " Association - Type: " + association.AssociationName + " From: " + tableName + " To: " + association.AssociatedTypeName);

								try
								{

									dataServices.Associate(association.AssociationName, associationField.FirstAssociatedTypeIdColumn, listItemUniqueId, associationField.SecondAssociatedTypeIdColumn, lookupListItem.GetUniqueId().ToString());


								}
								catch
								{

									logger.LogMessage("Information", eventPrefix + " Association failed, re-slamming associated items and trying again - Type: " + association.AssociationName + " From: " + tableName + " To: " + association.AssociatedTypeName);

									listItem.EnsureSlamAssociations(typeAssociations.Cast<Field>().ToList(), true);

									dataServices.Associate(association.AssociationName, associationField.FirstAssociatedTypeIdColumn, listItemUniqueId, associationField.SecondAssociatedTypeIdColumn, lookupListItem.GetUniqueId().ToString());

								}


							}

						}

					}

					logger.LogMessage("Information", eventPrefix + " Associations Complete - " + fullConfigurationLabel);

					var attachmentTableName = configuration.DataMapping.GetTypeAttribute(((SlamItemContext.ProcessedByContentType) ? "" : list.ID.ToString()), typeName, "AttachmentTableName");

					if (!string.IsNullOrEmpty(attachmentTableName))
					{

						logger.LogMessage("Information", eventPrefix + " Attachments - " + fullConfigurationLabel);

						var f = outputFields[0];

						var fieldName = f.Name;

						if (f is SqlMappedField)
						{

							fieldName = String.IsNullOrEmpty((f as SqlMappedField).Column) ? fieldName : (f as SqlMappedField).Column;

						}

						logger.LogMessage("Information", eventPrefix + " Delete Attachments - " + fullConfigurationLabel);

						// Existing attachment rows for this key value are deleted before every
						// current attachment is inserted, so the table mirrors the item's
						// attachments after each update.
						dataServices.Delete(attachmentTableName, Convert.ToString(fieldValues[fieldName]), true, fieldName);

						var filePath = listItem.Attachments.UrlPrefix.Replace(web.Url, "");

						foreach (string t in listItem.Attachments)
						{

							var attachmentValues = new Hashtable();

							attachmentValues.Add(fieldName, fieldValues[fieldName]);

							attachmentValues.Add("FileUrl", filePath + t);

							dataServices.Insert(attachmentTableName, attachmentValues, true, GetTableName(tableName));

						}

						logger.LogMessage("Information", eventPrefix + " Attachments Complete - " + fullConfigurationLabel);

					}

					success = true;

				}
				else
				{

					success = true;
				}

				logger.LogMessage("Information", "ContentItem CT Update - Update Tag Associations - " + fullConfigurationLabel);

				// When the link table exists, this item's old feature-on-tag rows are deleted so
				// that the parse loop below can rebuild them. A newly created table has nothing to
				// delete.
				if (!contentItemDataService.VerifyContentItemFeatureOnTagTableExists(dataSchema))
				{

					logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Create Content Item Feature On Tag Table - " + fullConfigurationLabel);

					var contentItemTagProfileField = contentItemProfile.GetContentItemFeatureOnTagAssociationField();

					contentItemDataService.CreateContentItemFeatureOnTagTable(dataSchema, contentItemTagProfileField.AssociationName, contentItemTagProfileField.FirstAssociatedTypeTableName, contentItemTagProfileField.FirstAssociatedTypeIdColumn, contentItemTagProfileField.FirstAssociatedTypeIdSqlType, contentItemTagProfileField.FirstAssociatedTypeIdSourceColumn, contentItemTagProfileField.SecondAssociatedTypeTableName, contentItemTagProfileField.SecondAssociatedTypeIdColumn, contentItemTagProfileField.SecondAssociatedTypeIdSqlType, contentItemTagProfileField.SecondAssociatedTypeIdSourceColumn);

				}
				else
				{

					logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Delete ContentItem Feature On Tag for Item - " + listItemUniqueId);

					contentItemDataService.DeleteContentItems(dataSchema, "ContentItemFeatureOnTag", listItemUniqueId);
					
				}


				// The feature-location table follows the same rule: create it when it is missing,
				// or else clear this item's rows before they are rebuilt.
				if (!contentItemDataService.VerifyContentItemFeatureLocationTableExists(dataSchema))
				{

					logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Create Content Item Feature Location Table - " + fullConfigurationLabel);

					var contentItemTagProfileField = contentItemProfile.GetContentItemFeatureLocationAssociationField();

					contentItemDataService.CreateContentItemFeatureLocationTable(dataSchema, contentItemTagProfileField.AssociationName, contentItemTagProfileField.FirstAssociatedTypeTableName, contentItemTagProfileField.FirstAssociatedTypeIdColumn, contentItemTagProfileField.FirstAssociatedTypeIdSqlType, contentItemTagProfileField.FirstAssociatedTypeIdSourceColumn, contentItemTagProfileField.SecondAssociatedTypeTableName, contentItemTagProfileField.SecondAssociatedTypeIdColumn, contentItemTagProfileField.SecondAssociatedTypeIdSqlType, contentItemTagProfileField.SecondAssociatedTypeIdSourceColumn);



				}
				else
				{

					logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Delete ContentItem Feature Location for Item - " + listItemUniqueId);

					contentItemDataService.DeleteContentItems(dataSchema, "ContentItemFeatureLocation", listItemUniqueId);

				}

				// Prevents duplicate feature-on-tag rows for one tag id within this call. Location
				// entries are inserted once per occurrence.
				var tags = new List<string>();


				foreach (SPField field in listItem.Fields)
				{

					if (field is SlamField && listItem.GetUniqueId() != null)
					{

						var slamField = (SlamField)field;

						if (listItem[slamField.Id] != null )
						{
							if (slamField.UserControl.Contains("FeatureOnTagField"))
							{

								var featureOnTags = FeatureOnTagFieldServices.ParseFeatureOnTagValue((string)listItem[slamField.Title]);

								foreach (var featureOnTag in featureOnTags)
								{

									if (featureOnTag.Type == FeatureType.Tag)
									{

										if (!tags.Contains(featureOnTag.Id))
										{

											logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Content Item Feature On Tag Association - From: " + listItemUniqueId + " To: " + featureOnTag.Id);

											// Rows are keyed by listItemUniqueId, so a draft's
											// links go under the "-p" id. An unparsable
											// FeatureLevel throws and ends the call as a failure.
											contentItemDataService.InsertContentItemFeatureOnTagItem(dataSchema, listItemUniqueId, featureOnTag.Id, Int32.Parse(featureOnTag.FeatureLevel));

											tags.Add(featureOnTag.Id);

										}

									}
									else
									{

										logger.LogMessage("Information", "ContentItem " + eventPrefix + " - Content Item Feature Location Association - From: " + listItemUniqueId + " To: " + featureOnTag.Id);

										contentItemDataService.InsertContentItemFeatureLocationItem(dataSchema, listItemUniqueId, featureOnTag.Id, Int32.Parse(featureOnTag.FeatureLevel));

									}

								}

							}

						}

					}

				}

				logger.LogMessage("Information", eventPrefix + " Calling Clear Cache URLs - " + fullConfigurationLabel);

				var clearCacheUrls = contentItemProfile.GetClearCacheUrls();


				foreach (var clearCacheUrl in clearCacheUrls)
				{

					// Cache endpoints receive the id used for this write, which carries the "-p"
					// suffix when a draft was saved.
					ContentItemServices.ExecuteClearCacheUrl(clearCacheUrl.Url.TrimEnd('/') + "/" + listItemUniqueId, clearCacheUrl.Uri, clearCacheUrl.AuthType, clearCacheUrl.UserName, clearCacheUrl.Password, clearCacheUrl.Domain);

				}

				// Cache invalidation errors are logged and do not affect success.
				try
				{

					if (SlamCmsContext.Data != null)
					{

						SlamCmsContext.Data.Cache.InvalidateQueries();

					}
				}
				catch (Exception ex)
				{

					logger.LogMessage("Exception", ex.ToString());

				}



				logger.LogMessage("Information", "ContentItem " + eventPrefix + " Complete - " + fullConfigurationLabel);

				// A draft saved under "-p" still needs a live row. The key is "Primary" plus the
				// first profile field's column or name, for example a column "Id" gives
				// "PrimaryId". When no ContentItem row exists for that value, a dummy live item is
				// synced in place of the draft.
				if (publishStatus != ContentItemStatus.Live.Name && listItem.HasPublishedVersion)
                {

					if(!contentItemDataService.VerifyContentItemExists(dataSchema, contentItemValues["Primary" + ((contentItemProfileFields[0] is SqlMappedField) ? ((SqlMappedField)contentItemProfileFields[0]).Column : contentItemProfileFields[0].Name)].ToString()))
					{

						var dummyListItem = listItem.GetDummyLiveListItem();

						// Downstream code reads SlamItemContext.ListItem, so it is pointed at the
						// dummy for the nested call and restored afterwards. The nested Update
						// catches its own exceptions, so the restore line is always reached, and
						// its return value does not affect this call's result.
						SlamItemContext.ListItem = dummyListItem;

						Update(dummyListItem, dataServices, configuration, logger, contentItemDataService, dataSchema, eventPrefix, false);

						SlamItemContext.ListItem = listItem;

					}

                }

			}
			catch (Exception ex)
			{

				// Logs the failure and reports false. Database rows and item changes made earlier
				// in this call are not undone.
				logger.LogMessage("Exception", ex.ToString());

				success = false;

			}

			// Logged after both success and failure, naming the item actually passed to this call.
			logger.LogEvent("Update", SlamItemContext.TypeName, "List: " + list.Title + Environment.NewLine + "ListItem: " + listItem.GetTitle() + ", " + listItem.GetUniqueId());

			return success;

		}
    }
}
