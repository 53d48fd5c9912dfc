// Host stand-in: entity events and the event publisher, written from the parts' callers.
using Microsoft.Extensions.DependencyInjection;
using Nop.Core;
using Nop.Core.Infrastructure;

namespace Nop.Core.Events
{
    public class EntityInsertedEvent<T> where T : BaseEntity
    {
        public EntityInsertedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public class EntityUpdatedEvent<T> where T : BaseEntity
    {
        public EntityUpdatedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }

    public class EntityDeletedEvent<T> where T : BaseEntity
    {
        public EntityDeletedEvent(T entity) => Entity = entity;
        public T Entity { get; }
    }
}

namespace Nop.Services.Events
{
    /// <summary>A handler of event T; a part implements whichever form it has.</summary>
    public interface IConsumer<T>
    {
        void HandleEvent(T eventMessage) => HandleEventAsync(eventMessage).GetAwaiter().GetResult();
        Task HandleEventAsync(T eventMessage)
        {
            HandleEvent(eventMessage);
            return Task.CompletedTask;
        }
    }

    public interface IEventPublisher
    {
        Task PublishAsync<TEvent>(TEvent @event);
        void Publish<TEvent>(TEvent @event) => PublishAsync(@event).GetAwaiter().GetResult();
    }

    /// <summary>Hands an event to every registered consumer of its type, but for one whose plugin is not installed.</summary>
    public class EventPublisher : IEventPublisher
    {
        public async Task PublishAsync<TEvent>(TEvent @event)
        {
            var provider = EngineContext.Current.Provider;
            foreach (var consumer in provider.GetServices<IConsumer<TEvent>>())
                if (Plugins.PluginService.Descriptors.FirstOrDefault(d => d.Assembly == consumer.GetType().Assembly) is not { Installed: false })
                    await consumer.HandleEventAsync(@event);
        }
    }
}
