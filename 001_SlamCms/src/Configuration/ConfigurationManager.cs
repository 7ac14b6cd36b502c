/*
 * Static entry point for configuration. It finds the solution root by climbing from the
 * application's base directory to the first ancestor that holds a config folder. It creates the
 * solution and environment configurations on first use and keeps them in static fields. Creating
 * the environment configuration resolves ConfigurationFolderPath, and with it the solution root,
 * before Environment.config is read.
 */
using System;
using System.IO;

namespace SlamCms.Configuration
{
    public class ConfigurationManager : Object
    {
        #region Fields

        private static string _solutionRootFolderPath;
        private static SolutionConfiguration _solutionConfiguration;
        private static EnvironmentConfiguration _environmentConfiguration;
        #endregion Fields
        #region Properties

        public static string ConfigurationFolderPath
        {
            get
            {
                // Unlike the root path, this is recomputed and checked on disk at every access. It
                // throws when the root has no config folder.
                var configDirectoryInfo = new DirectoryInfo(Path.Combine(SolutionRootFolderPath, "config"));
                if (!configDirectoryInfo.Exists && !Directory.Exists(configDirectoryInfo.FullName))
                {
                    throw new DirectoryNotFoundException("Configuration directory not found.  SLAM CMS Configuration expects a configuration directory to exist at " + configDirectoryInfo.FullName);
                }
                return configDirectoryInfo.FullName;
            }
        }

        public static string SolutionRootFolderPath
        {
            get
            {
                // The root is computed once and cached. A lookup that throws leaves the field
                // empty, so the next access tries again.
                if (string.IsNullOrEmpty(_solutionRootFolderPath))
                {
                    var baseDirectory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
                    var solutionDirectory = FindSolutionDirectory(baseDirectory);
                    // The fallback to the base directory's parent applies only when the search
                    // returns null, which happens when a directory it checks does not exist.
                    // Reaching the top of the drive without finding a config folder throws
                    // instead.
                    if (solutionDirectory == null)
                    {
                        solutionDirectory = baseDirectory.Parent;
                    }

                    if (!solutionDirectory.Exists)
                        throw new DirectoryNotFoundException("Solution root directory not found.  SLAM CMS Configuration expects this application's solution directory to exist at " + solutionDirectory.FullName);

                    _solutionRootFolderPath = solutionDirectory.FullName;
                }
                return _solutionRootFolderPath;
            }
        }

        public static SolutionConfiguration Solution
        {
            get
            {
                // Here and in Environment, a constructor that throws leaves the field null, so the
                // next access builds the object again.
                if (_solutionConfiguration == null)
                {
                    _solutionConfiguration = new SolutionConfiguration();
                }
                return _solutionConfiguration;
            }
        }

        public static EnvironmentConfiguration Environment
        {
            get
            {
                if (_environmentConfiguration == null)
                {
                    _environmentConfiguration = new EnvironmentConfiguration();
                }
                return _environmentConfiguration;
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Adds the layout, a user control under ~/_controltemplates/, to the control.
        /// </summary>
        public static void SetControlLayout(System.Web.UI.Control control, string layoutPath)
        {
            // Example: layoutPath "/Layouts/Main.ascx" loads
            // ~/_controltemplates/Layouts/Main.ascx. Leading slashes are trimmed so the separator
            // is not doubled. The control must already belong to a page.
            control.Controls.Add(control.Page.LoadControl("~/_controltemplates/" + layoutPath.TrimStart('/')));
        }

        /// <summary>
        /// Checks the parent of the given directory, never the directory itself, for a subfolder
        /// named config in any case, then recurses upward. Example: starting from C:\Sln\Web it
        /// checks C:\Sln, then C:\, then throws when the parent is null.
        /// </summary>
        private static DirectoryInfo FindSolutionDirectory(DirectoryInfo currentDirectory)
        {
            var d = (DirectoryInfo)null;
            currentDirectory = currentDirectory.Parent;
            if (currentDirectory == null)
            {
                throw new DirectoryNotFoundException("There's no config folder for the solution. Please check that you have the proper config folder and config files for the solution");
            }

            if (currentDirectory.Exists)
            {
                foreach (var directory in currentDirectory.GetDirectories())
                {
                    if (directory.Name.Equals("config", StringComparison.OrdinalIgnoreCase) && d == null)
                    {
                        d = currentDirectory;
                        break;
                        }
                }
                if (d == null)
                {
                    d = ConfigurationManager.FindSolutionDirectory(currentDirectory);
                }
            }
            return d;
        }
        #endregion Methods
    }
}
