using Pulsus;

namespace SlamCms.Logging
{
    /// <summary>
    /// Starts log events; the returned builder is filled in and pushed by the caller.
    /// </summary>
    public interface ILogManager
    {
        LoggingEventBuilder CreateEvent();
    }
}
