/*
 * Adapts a delegate to the event handler interface, letting the dispatcher keep plain actions in
 * its handler list and match them by event type like handler objects.
 */
using System;
using SlamCms.Common;

namespace SlamCms.DomainEvents
{
    /// <summary>
    /// <see cref="IDomainEventHandler{T}"/> implementation which delegates <see cref="Handle"/> to an action.
    /// </summary>
    internal class ActionDomainEventHandler<T> : IDomainEventHandler<T>
        where T : IDomainEvent
    {
        readonly Action<EventContext<T>> _handler;

        public ActionDomainEventHandler(Action<EventContext<T>> handler)
        {
            Ensure.ArgumentNotNull(handler, "handler");

            _handler = handler;
        }

        public void Handle(EventContext<T> eventContext)
        {
            // Runs the delegate with the context the dispatcher passes; any exception reaches the
            // dispatcher's caller.
            _handler(eventContext);
        }
    }
}
