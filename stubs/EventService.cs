// Stand-in for the host framework's IXVEVO.Jarvis.EventService, which no registry serves: it delivers
// events to subscribers in this process only.
using System;
using System.Collections.Generic;

namespace IXVEVO.Jarvis.EventService
{
    /// <summary>
    /// The data an event carries.
    /// </summary>
    public class EventData : Dictionary<string, object>
    {
    }

    /// <summary>
    /// An event as a subscriber gets it.
    /// </summary>
    public class EventInfo
    {
        /// <summary>
        /// The publisher id under <c>publisherId</c>, the event name under <c>eventName</c> and the
        /// event's data under <c>extraData</c>.
        /// </summary>
        public Dictionary<string, object> eventData = new Dictionary<string, object>();
    }

    /// <summary>
    /// Publishes events under one publisher id.
    /// </summary>
    public class Publisher
    {
        private readonly string _publisherId;

        private Publisher(string publisherId)
        {
            _publisherId = publisherId;
        }

        /// <summary>
        /// Raised for each event any publisher of this process publishes.
        /// </summary>
        public static event Action<EventInfo> Published;

        /// <summary>
        /// Makes a publisher with its id.
        /// </summary>
        public static Publisher Create(string publisherId) => new Publisher(publisherId);

        /// <summary>
        /// Hands the event to each subscriber.
        /// </summary>
        public void Publish(string eventName, EventData data)
        {
            var eventInfo = new EventInfo();
            eventInfo.eventData["publisherId"] = _publisherId;
            eventInfo.eventData["eventName"] = eventName;
            eventInfo.eventData["extraData"] = data;
            Published?.Invoke(eventInfo);
        }
    }
}
