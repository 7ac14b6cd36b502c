// Stands in for SharePoint 2010's web services (Lists.asmx, search.asmx, Authentication.asmx,
// the Windows sign-in page and document library file GET/PUT) for the SlamCms client library.
using System;
using System.IO;

namespace SharePointServer
{
    /// <summary>
    /// Usage: mono SharePointServer.exe [port] [dataFolder]. Listens on 127.0.0.1:port (default
    /// 8090) and keeps its lists, files and users in dataFolder (default ./SharePointData).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            var dataFolder = Path.GetFullPath(args.Length > 1 ? args[1] : "SharePointData");
            Directory.CreateDirectory(dataFolder);

            var server = new Server(port, new ListStore(dataFolder), new UserStore(dataFolder));
            server.Start();
            Console.WriteLine("SharePoint stand-in listening on http://127.0.0.1:{0}/ with data in {1}", port, dataFolder);
            server.Run();
            return 0;
        }
    }
}
