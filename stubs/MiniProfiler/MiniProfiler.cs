// Stand-in for MiniProfiler 3 (StackExchange.Profiling, System.Web flavour): a per-request
// profiler kept in HttpContext.Items, started and stopped by static methods, with timed steps
// and an HTML rendering of the current request's timings.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Web;

namespace StackExchange.Profiling
{
	public class MiniProfiler
	{
		private const string ItemsKey = "StackExchange.Profiling.MiniProfiler";

		private readonly Stopwatch _stopwatch = Stopwatch.StartNew();

		private MiniProfiler(string name)
		{
			Name = name;
			Started = DateTime.UtcNow;
			Root = new Timing(this, null, name);
			Head = Root;
		}

		public string Name { get; private set; }
		public DateTime Started { get; private set; }
		public Timing Root { get; private set; }
		public bool IsStopped { get; private set; }

		/// <summary>
		/// The innermost open step; new steps become its children.
		/// </summary>
		internal Timing Head { get; set; }

		internal double ElapsedMilliseconds
		{
			get { return _stopwatch.Elapsed.TotalMilliseconds; }
		}

		/// <summary>
		/// The profiler of the current request, or null when none was started (or outside a
		/// request).
		/// </summary>
		public static MiniProfiler Current
		{
			get
			{
				var context = HttpContext.Current;
				return context == null ? null : context.Items[ItemsKey] as MiniProfiler;
			}
		}

		/// <summary>
		/// Starts profiling the current request, named after its URL. Does nothing outside a
		/// request.
		/// </summary>
		public static MiniProfiler Start()
		{
			var context = HttpContext.Current;
			if (context == null)
				return null;

			var profiler = new MiniProfiler(context.Request.Url.PathAndQuery);
			context.Items[ItemsKey] = profiler;
			return profiler;
		}

		/// <summary>
		/// Closes every open step of the current request's profiler. The profiler stays in
		/// HttpContext.Items so its timings can still be read.
		/// </summary>
		public static void Stop()
		{
			var profiler = Current;
			if (profiler == null || profiler.IsStopped)
				return;

			while (profiler.Head != null)
				profiler.Head.Stop();
			profiler.IsStopped = true;
			profiler._stopwatch.Stop();
		}

		/// <summary>
		/// An HTML block listing the current request's steps (nested by indentation) with their
		/// start offset and duration; empty when the request is not profiled.
		/// </summary>
		public static IHtmlString RenderIncludes()
		{
			var profiler = Current;
			if (profiler == null)
				return new HtmlString(string.Empty);

			var html = new StringBuilder();
			html.Append("<div class=\"profiler-results\" style=\"position:fixed;right:0;top:0;z-index:2147483647;background:#fff;border:1px solid #888;font:11px monospace;padding:4px;\">");
			html.Append("<table><thead><tr><th style=\"text-align:left\">step</th><th>start (ms)</th><th>duration (ms)</th></tr></thead><tbody>");
			AppendTiming(html, profiler.Root, 0, profiler.ElapsedMilliseconds);
			html.Append("</tbody></table></div>");
			return new HtmlString(html.ToString());
		}

		private static void AppendTiming(StringBuilder html, Timing timing, int depth, double now)
		{
			var duration = timing.DurationMilliseconds ?? (now - timing.StartMilliseconds);
			html.AppendFormat(CultureInfo.InvariantCulture,
				"<tr><td style=\"padding-left:{0}em\">{1}{2}</td><td style=\"text-align:right\">+{3:0.0}</td><td style=\"text-align:right\">{4:0.0}</td></tr>",
				depth, HttpUtility.HtmlEncode(timing.Name), timing.DurationMilliseconds.HasValue ? "" : " (open)",
				timing.StartMilliseconds, duration);
			foreach (var child in timing.Children)
				AppendTiming(html, child, depth + 1, now);
		}

		internal Timing StartStep(string name)
		{
			var timing = new Timing(this, Head, name);
			Head = timing;
			return timing;
		}
	}
}
