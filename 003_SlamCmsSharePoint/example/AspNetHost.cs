using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Hosting;

namespace SharePointHost
{
	/// <summary>
	/// ASP.NET hosted in-process as SharePoint's web application: ApplicationHost makes an
	/// application domain over a copy of 003_SlamCmsSharePoint/web (SharePoint's _layouts,
	/// _controltemplates, _vti_bin; bin gets the program's assemblies) in the program's folder, and
	/// the farm is built again inside that domain. Jobs that need pages run there through RunJob;
	/// Process sends one request (verb, URL, body) and returns the response.
	/// </summary>
	public class AspNetHost : MarshalByRefObject
	{
		private static AspNetHost _host;
		private static Farm _farm;

		/// <summary>The hosted domain's farm; null outside it.</summary>
		public static Farm HostedFarm { get { return _farm; } }

		public static AspNetHost Get(Farm farm)
		{
			if (_host == null)
			{
				var root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web");
				CopyFolder(Path.Combine(Farm.RepositoryRoot, "003_SlamCmsSharePoint", "web"), root);
				Directory.CreateDirectory(Path.Combine(root, "bin"));
				foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory).Where(f => !f.EndsWith(".db")))
					CopyFile(file, Path.Combine(root, "bin", Path.GetFileName(file)));
				var host = (AspNetHost)ApplicationHost.CreateApplicationHost(typeof(AspNetHost), "/", root);
				host.Start(farm.DataFolder);
				_host = host;
			}
			return _host;
		}

		/// <summary>Runs a job in the hosted domain: there directly, elsewhere through the host.</summary>
		public static string RunHosted(HostJob job, Farm farm, IDictionary<string, string> args)
		{
			if (_farm != null)
				return null;
			return Get(farm).RunJob(job.Name, new Dictionary<string, string>(args, StringComparer.OrdinalIgnoreCase));
		}

		public override object InitializeLifetimeService()
		{
			return null;
		}

		public void Start(string dataFolder)
		{
			// SharePoint 2010 runs ASP.NET 2.0, which calls no PreApplicationStartMethod: SlamCms's
			// (registering the front end's start module) is marked as called, so that global.asax's
			// SlamCmsApplication alone starts the application, as on SharePoint.
			typeof(SlamCms.Web.PreApplicationStartCode).GetField("_startWasCalled", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, true);
			_farm = Farm.Build(dataFolder);
			HostingEnvironment.RegisterVirtualPathProvider(new ListFormPathProvider());
		}

		public string RunJob(string name, Dictionary<string, string> args)
		{
			return HostJob.Find(name).Run(_farm, args);
		}

		/// <summary>
		/// Sends a request to the hosted application (url server-relative, with its query string);
		/// body is posted form data or, with contentType, the raw body.
		/// </summary>
		public static Response Process(string verb, string url, string body = null, string contentType = null)
		{
			return Process(verb, url, body == null ? null : Encoding.UTF8.GetBytes(body), contentType);
		}

		public static Response Process(string verb, string url, byte[] body, string contentType)
		{
			var output = new StringWriter();
			var parts = url.Split(new[] { '?' }, 2);
			var request = new Request(parts[0].TrimStart('/'), parts.Length > 1 ? parts[1] : "", output, verb, body,
				contentType ?? (body == null ? null : "application/x-www-form-urlencoded"));
			HttpRuntime.ProcessRequest(request);
			request.Done.WaitOne(TimeSpan.FromSeconds(60));
			return new Response { Status = request.Status, Location = request.Location, Body = output.ToString(), ContentType = request.ContentType, Data = request.Data.ToArray() };
		}

		private static void CopyFolder(string source, string target)
		{
			Directory.CreateDirectory(target);
			foreach (var file in Directory.GetFiles(source))
				CopyFile(file, Path.Combine(target, Path.GetFileName(file)));
			foreach (var folder in Directory.GetDirectories(source).Where(d => Path.GetFileName(d) != "bin"))
				CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
		}

		private static void CopyFile(string source, string target)
		{
			if (!File.Exists(target) || File.GetLastWriteTimeUtc(target) < File.GetLastWriteTimeUtc(source))
				File.Copy(source, target, true);
		}

		[Serializable]
		public class Response
		{
			public int Status;
			public string Location;
			public string Body;
			public string ContentType;
			public byte[] Data;

			public override string ToString()
			{
				return Status + (Location == null ? "" : " Location: " + Location) + "\n" + Body;
			}
		}

		// A request at the site collection's host and port, with a verb and body for postbacks.
		private class Request : SimpleWorkerRequest
		{
			private readonly string _verb;
			private readonly byte[] _body;
			private readonly string _contentType;
			private readonly Uri _site = new Uri(SlamCms.Configuration.ConfigurationManager.Environment.DefaultApplication.AdminUrl);
			public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);
			public int Status = 200;
			public string Location;
			public string ContentType;
			public readonly MemoryStream Data = new MemoryStream();

			public Request(string page, string query, TextWriter output, string verb, byte[] body, string contentType)
				: base(page, query, output)
			{
				_verb = verb;
				_body = body;
				_contentType = contentType;
				_path = "/" + page;
				// A service's operation follows the .svc file as path info.
				var svc = _path.IndexOf(".svc/", StringComparison.OrdinalIgnoreCase);
				if (svc >= 0)
				{
					_pathInfo = _path.Substring(svc + 4);
					_path = _path.Substring(0, svc + 4);
				}
			}

			// Mono's SimpleWorkerRequest takes what follows the page's first folder as path info.
			private readonly string _path;
			private readonly string _pathInfo = "";
			public override string GetUriPath() { return _path + _pathInfo; }
			public override string GetFilePath() { return _path; }
			public override string GetPathInfo() { return _pathInfo; }
			public override string GetFilePathTranslated() { return Path.Combine(HttpRuntime.AppDomainAppPath, _path.TrimStart('/')); }

			public override string GetHttpVerbName() { return _verb; }
			public override string GetServerName() { return _site.Host; }
			public override int GetLocalPort() { return _site.Port; }
			public override byte[] GetPreloadedEntityBody() { return _body; }
			public override bool IsEntireEntityBodyIsPreloaded() { return true; }
			public override int GetPreloadedEntityBodyLength() { return _body == null ? 0 : _body.Length; }
			public override int GetTotalEntityBodyLength() { return GetPreloadedEntityBodyLength(); }

			public override string GetKnownRequestHeader(int index)
			{
				if (index == HeaderContentType) return _contentType;
				if (index == HeaderContentLength) return _body == null ? null : _body.Length.ToString();
				if (index == HeaderHost) return _site.Authority;
				return base.GetKnownRequestHeader(index);
			}

			public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; }

			public override void SendKnownResponseHeader(int index, string value)
			{
				if (index == HeaderLocation) Location = value;
				if (index == HeaderContentType) ContentType = value;
				base.SendKnownResponseHeader(index, value);
			}

			// The body's bytes as sent (the writer's text would mangle an image).
			public override void SendResponseFromMemory(byte[] data, int length)
			{
				Data.Write(data, 0, length);
				base.SendResponseFromMemory(data, length);
			}

			public override void EndOfRequest()
			{
				base.EndOfRequest();
				Done.Set();
			}
		}
	}
}
