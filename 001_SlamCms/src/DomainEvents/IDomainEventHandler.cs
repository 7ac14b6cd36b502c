namespace SlamCms.DomainEvents
{
    /// <summary>
    /// Handles one type of domain event.
    /// </summary>
    public interface IDomainEventHandler<T>
        where T : IDomainEvent
    {
        void Handle(EventContext<T> eventContext);
    }
}
