/*
 * Plain settable data holder for one provisioning module: a provisioning URL, a physical path, and
 * its files, each with a name, path and string property map.
 */
using System.Collections.Generic;

namespace SlamCms.SharePoint.Core.Extensions
{
    public class Module
    {
        public string ProvisioningUrl { get; set; }
        public string PhysicalPath { get; set; }
        public File[] Files { get; set; }

        public class File
        {
            public string Name { get; set; }
            public string Path { get; set; }
            public Dictionary<string, string> Properties { get; set; } 
        }
       
    }

}
