/*
 * Defines two SharePoint cmdlets. Copy-SiteStructure passes a source and a destination URL to
 * PublishingSiteService.CopySite. Export-SlamSite passes a site URL and a file name to
 * MigrationService.Export. Both catch every exception and write it as output instead of a
 * PowerShell error record.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.PowerShell;
using System.Management.Automation;
using System;
using SlamCms.SharePoint.Migration;

namespace SlamCms.SharePoint.PowerShell
{
    [Cmdlet(VerbsCommon.Copy, "SiteStructure")]
    public class SpCmdletCopySiteStructure : SPCmdlet
    {
        [Parameter(Mandatory = true)]
        public string SourceSiteUrl { get; set; }

        [Parameter(Mandatory = true)]
        public string DestinationSiteUrl { get; set; }

        /// <summary>
        /// This runs before InternalProcessRecord. If either URL is null or empty, it writes a
        /// non-terminating error and skips processing.
        /// </summary>
        protected override void InternalValidate()
        {
            if (string.IsNullOrEmpty(SourceSiteUrl) || string.IsNullOrEmpty(DestinationSiteUrl))
            {

                WriteError(new PSArgumentNullException("SourceSiteUrl", "SourceSiteUrl and DestinationSiteUrl must be specified"), ErrorCategory.InvalidArgument, null);
                SkipProcessCurrentRecord();
            }
        }

        protected override void InternalProcessRecord()
        {
            try
            {
            	WriteObject("Beginning site copy structure from: " + SourceSiteUrl + " to: " + DestinationSiteUrl);
                PublishingSiteService.CopySite(SourceSiteUrl, DestinationSiteUrl);
            }
            catch (Exception ex)
            {
				// Errors are written as plain output objects, so the pipeline does not see a
				// failure.
				WriteObject("There was an error during the process.");
				WriteObject(ex.Message);
            }
        }
    }

    [Cmdlet(VerbsData.Export, "SlamSite")]
    public class SpCmdletExportSlamSite : SPCmdlet
    {
        [Parameter(Mandatory = true)]
        public string SiteUrl { get; set; }

        [Parameter(Mandatory = true)]
        public string FileName { get; set; }

        [Parameter(Mandatory = false)]
        public SwitchParameter IncludeContent { get; set; }

        protected override void InternalProcessRecord()
        {
            try
            {
                // IncludeContent.IsPresent is true only when the switch is given on the command
                // line.
                MigrationService.Export(SiteUrl, FileName, true, IncludeContent.IsPresent);
            }
            catch (Exception ex)
            {
                // Writes the full exception text, including the stack trace, as the result.
                WriteResult(ex.ToString());
            }
        }

        
    }
}
