// Stand-in for Pulsus (logging library): the severity of a logging event.
namespace Pulsus
{
	public enum LoggingEventLevel
	{
		Information,
		Warning,
		Error
	}
}
