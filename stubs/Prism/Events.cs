// Stand-in for Prism.Events (Prism is not served by the registry): an event aggregator whose
// UIThread subscriptions run through the synchronization context current when it was made.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
    public enum ThreadOption
    {
        PublisherThread,
        UIThread
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();
        private readonly SynchronizationContext _synchronizationContext = SynchronizationContext.Current;

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType { SynchronizationContext = _synchronizationContext };
                    _events.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }

    public abstract class EventBase
    {
        /// <summary>
        /// Subscribers are held by strong reference and cannot be removed, while Prism holds them
        /// weakly by default and returns a token for unsubscribing.
        /// </summary>
        private readonly List<Action<object>> _subscriptions = new List<Action<object>>();

        internal SynchronizationContext SynchronizationContext { get; set; }

        protected void InternalSubscribe(Action<object> action, ThreadOption threadOption)
        {
            var context = SynchronizationContext;
            Action<object> subscription = action;
            if (threadOption == ThreadOption.UIThread && context != null)
            {
                // With no captured context, a UIThread subscription falls through and runs on the
                // publisher's thread, while Prism refuses such a subscription with an exception.
                subscription = payload => context.Post(_ => action(payload), null);
            }
            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }
        }

        protected void InternalPublish(object payload)
        {
            Action<object>[] subscriptions;
            lock (_subscriptions)
            {
                subscriptions = _subscriptions.ToArray();
            }
            foreach (var subscription in subscriptions)
            {
                subscription(payload);
            }
        }
    }

    public class PubSubEvent : EventBase
    {
        public void Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread)
            => InternalSubscribe(_ => action(), threadOption);

        public void Publish() => InternalPublish(null);
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread)
            => InternalSubscribe(payload => action((TPayload)payload), threadOption);

        public void Publish(TPayload payload) => InternalPublish(payload);
    }
}

namespace System.Collections.ObjectModel
{
    public static class CollectionExtensions
    {
        public static Collection<T> AddRange<T>(this Collection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
            return collection;
        }
    }
}
