using System;

namespace SlamCms.DomainEvents
{
    /// <summary>
    /// Keeps domain event handlers and dispatches events to those registered for their type.
    /// </summary>
    public interface IEventDispatcher
    {
        void Dispatch<T>(T argument) where T : IDomainEvent;

        void AddHandler<T>(Action<EventContext<T>> handler) where T : IDomainEvent;

        void AddHandler<T>(IDomainEventHandler<T> handler) where T : IDomainEvent;

        void ClearHandlers();

        void ClearHandlers<T>() where T : IDomainEvent;
    }
}
