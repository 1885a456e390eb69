using System;

namespace com.torvinex.eventbus
{
    /// <summary>
    /// Fires an event of type TE on its bus, built from the arguments by the function given to
    /// EventBus.CreateFirer.
    /// </summary>
    public class EventFirer<TE, A>
    {
        private readonly EventBus bus;
        private readonly Func<A, TE> createEvent;

        public EventFirer(EventBus bus, Func<A, TE> createEvent)
        {
            this.bus = bus;
            this.createEvent = createEvent;
        }

        public void Fire(A a)
        {
            bus.Fire(createEvent(a));
        }
    }

    public class EventFirer<TE, A, B>
    {
        private readonly EventBus bus;
        private readonly Func<A, B, TE> createEvent;

        public EventFirer(EventBus bus, Func<A, B, TE> createEvent)
        {
            this.bus = bus;
            this.createEvent = createEvent;
        }

        public void Fire(A a, B b)
        {
            bus.Fire(createEvent(a, b));
        }
    }
}
