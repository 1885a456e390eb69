using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.torvinex.eventbus
{
    /// <summary>
    /// Delivers events by their type. Fire&lt;T&gt; calls the listeners added for T, in the order
    /// they were added, then fires the same event on every child bus. A listener given an owner
    /// GameObject is dropped once that object is destroyed. A listener removed while an event is
    /// being delivered is not called for it; one added then waits for the next event.
    /// </summary>
    public class EventBus
    {
        private class Listener
        {
            public Delegate Handler;
            public GameObject Owner;
            public bool HasOwner;
            public bool Removed;

            public bool OwnerDestroyed
            {
                get { return HasOwner && Owner == null; }
            }
        }

        private readonly Dictionary<Type, List<Listener>> listeners = new Dictionary<Type, List<Listener>>();
        private readonly List<EventBus> childBuses = new List<EventBus>();

        public void AddListener<T>(Action<T> listener, GameObject owner = null)
        {
            List<Listener> list;
            if (!listeners.TryGetValue(typeof(T), out list))
            {
                list = new List<Listener>();
                listeners[typeof(T)] = list;
            }
            list.Add(new Listener { Handler = listener, Owner = owner, HasOwner = !ReferenceEquals(owner, null) });
        }

        /// <summary>
        /// Removes the earliest registration of this listener for T.
        /// </summary>
        public void RemoveListener<T>(Action<T> listener)
        {
            List<Listener> list;
            if (!listeners.TryGetValue(typeof(T), out list))
            {
                return;
            }
            int index = list.FindIndex(l => Equals(l.Handler, listener));
            if (index >= 0)
            {
                list[index].Removed = true;
                list.RemoveAt(index);
            }
        }

        public void Fire<T>(T evt)
        {
            List<Listener> list;
            if (listeners.TryGetValue(typeof(T), out list))
            {
                list.RemoveAll(l => l.OwnerDestroyed);
                foreach (var listener in list.ToArray())
                {
                    if (!listener.Removed && !listener.OwnerDestroyed)
                    {
                        ((Action<T>)listener.Handler)(evt);
                    }
                }
            }

            foreach (var child in childBuses.ToArray())
            {
                child.Fire(evt);
            }
        }

        /// <summary>
        /// Every event fired on this bus from now on is fired on the child bus as well.
        /// </summary>
        public void AddChildBusListener(EventBus child)
        {
            childBuses.Add(child);
        }

        public void RemoveChildBusListener(EventBus child)
        {
            childBuses.Remove(child);
        }

        public EventFirer<TE, A> CreateFirer<TE, A>(Func<A, TE> createEvent)
        {
            return new EventFirer<TE, A>(this, createEvent);
        }

        public EventFirer<TE, A, B> CreateFirer<TE, A, B>(Func<A, B, TE> createEvent)
        {
            return new EventFirer<TE, A, B>(this, createEvent);
        }
    }
}
