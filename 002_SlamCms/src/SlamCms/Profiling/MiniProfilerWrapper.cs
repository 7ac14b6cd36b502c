using System;
using StackExchange.Profiling;
using StackExchange.Profiling.Helpers;
using StackExchange.Profiling.Helpers.Dapper;
using StackExchange.Profiling.SqlFormatters;
using StackExchange.Profiling.UI;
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
