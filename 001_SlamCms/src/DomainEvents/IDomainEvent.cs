namespace SlamCms.DomainEvents
{
    /// <summary>
    /// Marks a class as an event that <see cref="DomainEventsManager"/> can raise.
    /// </summary>
    public interface IDomainEvent
    {
    }
}
