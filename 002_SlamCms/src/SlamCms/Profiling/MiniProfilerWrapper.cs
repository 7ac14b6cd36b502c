using System;
using StackExchange.Profiling;
namespace SlamCms.Profiling
{
	/// <summary>
	/// Wraps the MiniProfiler static methods for easy testing
	/// </summary>
	public class MiniProfilerWrapper : IProfiler
	{
		/// <summary>
		/// Delegates to the MiniProfiler.Current.Step static method
		/// </summary>
		public IDisposable Step(string name)
		{
			// MiniProfiler.Current is looked up on every call, so one wrapper instance can serve
			// all requests.
			return MiniProfiler.Current.Step(name);
		}		
	}
}
