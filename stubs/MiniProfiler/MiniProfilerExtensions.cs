// Stand-in for MiniProfiler 3 (StackExchange.Profiling): Step as an extension method, so
// MiniProfiler.Current.Step(name) is safe when the request is not profiled.
using System;

namespace StackExchange.Profiling
{
	public static class MiniProfilerExtensions
	{
		/// <summary>
		/// Opens a child step of the innermost open step; dispose the result to close it. Returns
		/// null (which a using block accepts) when profiler is null or already stopped.
		/// </summary>
		public static IDisposable Step(this MiniProfiler profiler, string name)
		{
			if (profiler == null || profiler.IsStopped)
				return null;
			return profiler.StartStep(name);
		}
	}
}
