/*
 * Moves a site between SharePoint and an XML file. Import loads the file into a MigratableSite and
 * passes it to the Import method on SPSite, together with the web's path relative to the
 * collection URL. Export builds a MigratableSite from the web at siteUrl and writes it as indented
 * XML. When content is included on import, the file's directory is passed along; otherwise an
 * empty string is passed.
 */
using System;
using System.IO;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebPartPages;
using System.Xml;
using System.Xml.Linq;

namespace SlamCms.SharePoint.Migration
{
    public static class MigrationService
    {
        public static void Import(string siteUrl, string filePath, bool includeContent, bool activateSlam)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            XmlTextReader fileReader = new XmlTextReader(filePath);
            // DTD processing is refused, so a file with a DOCTYPE fails to load.
            fileReader.ProhibitDtd = true;
            XDocument xDocument = XDocument.Load(fileReader);
            MigratableSite site = new MigratableSite();
            site.FromXml(xDocument.Element("Site"));            

            using (SPSite spSite = new SPSite(siteUrl))
            {
                if (includeContent)
                {
                    spSite.Import(siteUrl.Replace(spSite.Url, "").TrimStart(new char[] { '/' }), site, fileInfo.DirectoryName, activateSlam);
                }
                else
                {
                    spSite.Import(siteUrl.Replace(spSite.Url, "").TrimStart(new char[] { '/' }), site, "", activateSlam);
                }
            }
        }

        public static void Import(string siteUrl, string filePath, bool includeContent, bool activateSlam, Action<string> logAction)
        {
            FileInfo fileInfo = new FileInfo(filePath);
            XmlTextReader fileReader = new XmlTextReader(filePath);
            fileReader.ProhibitDtd = true;
            XDocument xDocument = XDocument.Load(fileReader);
            MigratableSite site = new MigratableSite();
            site.FromXml(xDocument.Element("Site"));

            using (SPSite spSite = new SPSite(siteUrl))
            {
                if (includeContent)
                {
                    spSite.Import(siteUrl.Replace(spSite.Url, "").TrimStart(new char[] { '/' }), site, fileInfo.DirectoryName, activateSlam, logAction);
                }
                else
                {
                    // Without content, logAction is not passed on, so nothing is logged.
                    spSite.Import(siteUrl.Replace(spSite.Url, "").TrimStart(new char[] { '/' }), site, "", activateSlam);
                }
            }
        }

        public static void Export(string siteUrl, string filePath, bool includeSubSites, bool includeContent)
        {
            FileInfo fileInfo = new FileInfo(filePath);

            using (SPSite site = new SPSite(siteUrl))
            using (SPWeb web = site.OpenWeb())
            {
                XElement element = web.Export(fileInfo.DirectoryName, true, includeContent).ToXml();
                XDocument export = new XDocument(element);
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.CloseOutput = true;
                // XmlWriter.Create with a path creates the file or overwrites an existing one.
                XmlWriter fw = XmlWriter.Create(filePath, settings);
                export.Save(fw);
                fw.Flush();
                fw.Close();
            }
        }
    }
}
