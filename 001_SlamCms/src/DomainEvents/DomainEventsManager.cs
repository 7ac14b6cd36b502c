using System;

namespace SlamCms.DomainEvents
{
    /// <summary>
    /// A simple domain event manager for raising events and subscribing to them using handlers.
    /// </summary>
    public static class DomainEventsManager
    {
        static DomainEventsManager()
        {
            // Set once in the static constructor; replacing Dispatcher later drops handlers
            // registered on the old one.
            Dispatcher = new DefaultEventDispatcher();
        }

        /// <summary>
        /// Gets or sets an <see cref="IEventDispatcher"/> to use when raising events.
        /// </summary>
        /// <remarks>
        /// Defaults to <see cref="DefaultEventDispatcher"/> if not set.
        /// </remarks>
        public static IEventDispatcher Dispatcher { get; set; }

        /// <summary>
        /// Registers a domain event handler.
        /// </summary>
        public static void AddHandler<T>(Action<EventContext<T>> handler) where T : IDomainEvent
        {
            Dispatcher.AddHandler(handler);
        }

        /// <summary>
        /// Registers a domain event handler.
        /// </summary>
        public static void AddHandler<T>(IDomainEventHandler<T> handler) where T : IDomainEvent
        {
            // The instance is wrapped as a delegate, so the dispatcher stores an action wrapper
            // rather than the handler itself.
            Dispatcher.AddHandler((Action<EventContext<T>>)handler.Handle);
        }

        /// <summary>
        /// Removes all event handlers.
        /// </summary>
        public static void ClearHandlers()
        {
            Dispatcher.ClearHandlers();
        }

        /// <summary>
        /// Raises a domain event.
        /// </summary>
        public static void Raise<T>(T domainEvent) where T : IDomainEvent
        {
            // Throws if Dispatcher has been set to null.
            Dispatcher.Dispatch(domainEvent);
        }
    }
}
