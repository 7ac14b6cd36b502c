// Stand-in for MiniProfiler 3 (StackExchange.Profiling): one timed step; disposing it stops it.
using System;
using System.Collections.Generic;

namespace StackExchange.Profiling
{
	public class Timing : IDisposable
	{
		private readonly MiniProfiler _profiler;

		internal Timing(MiniProfiler profiler, Timing parent, string name)
		{
			_profiler = profiler;
			Parent = parent;
			Name = name;
			Children = new List<Timing>();
			StartMilliseconds = profiler.ElapsedMilliseconds;
			if (parent != null)
				parent.Children.Add(this);
		}

		public string Name { get; private set; }
		public Timing Parent { get; private set; }
		public List<Timing> Children { get; private set; }

		/// <summary>
		/// Milliseconds from the start of the request to the start of this step.
		/// </summary>
		public double StartMilliseconds { get; private set; }

		/// <summary>
		/// Null while the step is open.
		/// </summary>
		public double? DurationMilliseconds { get; private set; }

		/// <summary>
		/// Stops this step, and any of its children still open; stopping twice does nothing.
		/// </summary>
		public void Stop()
		{
			if (DurationMilliseconds.HasValue)
				return;

			foreach (var child in Children)
				child.Stop();
			DurationMilliseconds = _profiler.ElapsedMilliseconds - StartMilliseconds;
			if (_profiler.Head == this)
				_profiler.Head = Parent;
		}

		public void Dispose()
		{
			Stop();
		}
	}
}
