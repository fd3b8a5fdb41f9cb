// Stand-in for Prism.Core's event aggregator (Prism is not served by any registry here): one event
// object per event type; subscribers run on the publisher's thread, in the order they subscribed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Events
{
    public abstract class EventBase
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            lock (_subscribers)
            {
                _subscribers.Add(action);
            }
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (_subscribers)
            {
                _subscribers.Remove(action);
            }
        }

        /// <summary>
        /// Works on a copy, so a subscriber may unsubscribe while it is being called.
        /// </summary>
        public void Publish(TPayload payload)
        {
            List<Action<TPayload>> subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToList();
            }

            foreach (var subscriber in subscribers)
            {
                subscriber(payload);
            }
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var existing))
                {
                    existing = new TEventType();
                    _events.Add(typeof(TEventType), existing);
                }

                return (TEventType)existing;
            }
        }
    }
}
