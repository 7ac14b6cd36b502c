using SlamCms.Common;

namespace SlamCms.DomainEvents
{
    /// <summary>
    /// What a handler receives: the event being dispatched.
    /// </summary>
    public class EventContext<T>
        where T : IDomainEvent
    {
        public EventContext(T domainEvent)
        {
            Ensure.ArgumentNotNull(domainEvent, "domainEvent");

            Event = domainEvent;
        }

        public T Event { get; private set; }
    }
}
