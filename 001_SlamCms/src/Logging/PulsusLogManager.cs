using Pulsus;

namespace SlamCms.Logging
{
    /// <summary>
    /// ILogManager over Pulsus: each event is a new Pulsus builder, sent to Pulsus' log on Push.
    /// </summary>
    public class PulsusLogManager : ILogManager
    {
        public LoggingEventBuilder CreateEvent()
        {
            return new LoggingEventBuilder();
        }
    }
}
