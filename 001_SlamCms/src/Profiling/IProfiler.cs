using System;

namespace SlamCms.Profiling
{
    /// <summary>
    /// Times a named step of a request until the returned object is disposed.
    /// </summary>
    public interface IProfiler
    {
        IDisposable Step(string name);
    }
}
