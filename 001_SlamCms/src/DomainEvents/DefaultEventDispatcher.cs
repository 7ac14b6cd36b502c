using System;
using System.Collections.Generic;
using System.Linq;

namespace SlamCms.DomainEvents
{
    /// <summary>
    /// Default <see cref="IEventDispatcher"/> using a very simple <see cref="List{T}">list</see> to manage handlers.
    /// </summary>
    public class DefaultEventDispatcher : IEventDispatcher
    {
        /// <summary>
        /// Holds handlers of every event type together; GetHandlers filters by type at dispatch
        /// time.
        /// </summary>
        protected readonly IList<Object> Handlers = new List<Object>();

        /// <summary>
        /// Dispatches an event to any handlers which have been registered for it.
        /// </summary>
        public virtual void Dispatch<T>(T argument) where T : IDomainEvent
        {
            // One context instance is shared by every handler for this dispatch.
            var ec = new EventContext<T>(argument);
            // Handlers are copied to an array first so a handler that adds or clears handlers does
            // not break the enumeration.
            foreach (var handler in GetHandlers<T>().ToArray())
                handler.Handle(ec);
        }

        /// <summary>
        /// Adds a handler for an event.
        /// </summary>
        public virtual void AddHandler<T>(Action<EventContext<T>> handler) where T : IDomainEvent
        {
            Handlers.Add(new ActionDomainEventHandler<T>(handler));
        }

        /// <summary>
        /// Adds an event handler instance.
        /// </summary>
        public virtual void AddHandler<T>(IDomainEventHandler<T> handler) where T : IDomainEvent
        {
            Handlers.Add(handler);
        }

        /// <summary>
        /// Clears all event handlers.
        /// </summary>
        public virtual void ClearHandlers()
        {
            Handlers.Clear();
        }


        /// <summary>
        /// Clears all event handlers for a particular type of event.
        /// </summary>
        public virtual void ClearHandlers<T>() where T : IDomainEvent
        {
            // Copied to an array because removing while enumerating the live list would throw.
            foreach (var handler in GetHandlers<T>().ToArray())
                Handlers.Remove(handler);
        }

        /// <summary>
        /// Gets any <see cref="IDomainEventHandler{T}"/> instances which match the event argument.
        /// </summary>
        protected virtual IEnumerable<IDomainEventHandler<T>> GetHandlers<T>() where T : IDomainEvent
        {
            // Matches by interface type, so handlers are run in registration order.
            foreach (object handler in Handlers)
                if (handler is IDomainEventHandler<T>)
                    yield return (IDomainEventHandler<T>)handler;
        }
    }
}
