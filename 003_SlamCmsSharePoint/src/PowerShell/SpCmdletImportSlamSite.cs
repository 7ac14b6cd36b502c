/*
 * Import-SlamSite cmdlet that runs MigrationService.Import for SiteUrl and FileName under elevated
 * privileges. It passes both switches as booleans and sends each progress message to verbose
 * output. Any exception is written as result text instead of being rethrown.
 */
namespace SlamCms.SharePoint.PowerShell
{
    using System;
    using System.IO;
    using System.Management.Automation;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.PowerShell;
    using SlamCms.SharePoint.Migration;

    [Cmdlet(VerbsData.Import, "SlamSite", SupportsShouldProcess = false)]
    public class SpCmdletImportSlamSite : SPCmdlet
    {
        [Parameter(Mandatory = true)]
        public string SiteUrl { get; set; }

        [Parameter(Mandatory = true)]
        public string FileName { get; set; }

        [Parameter(Mandatory = false)]
        public SwitchParameter IncludeContent { get; set; }

        [Parameter(Mandatory = false)]
        public SwitchParameter ActivateSlam { get; set; }

        protected override void InternalProcessRecord()
        {   
            try
            { 
                if (ActivateSlam)
                {
                    var file = new FileInfo(FileName);
                    // Done before the import so the app domain's config path names app.config in
                    // the import file's folder, e.g. C:\data\site.xml gives C:\data\app.config.
                    AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", Path.Combine(file.Directory.FullName, "app.config"));
                }

                SPSecurity.RunWithElevatedPrivileges(delegate ()
                {
                    MigrationService.Import(SiteUrl, FileName, IncludeContent.IsPresent, ActivateSlam.IsPresent, message => WriteVerbose(message));
                } );
            }
            catch(Exception e)
            {
                // The full exception text, stack trace included, goes to the output and the cmdlet
                // does not fail.
                WriteResult(e.ToString());
            }
        }
    }
}
