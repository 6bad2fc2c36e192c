using Prism.Events;

namespace ElraVio.Vcp.Events
{
    /// <summary>
    /// Represents an instance of the SubscriptionInactiveEvent class
    /// </summary>
    public class SubscriptionInactiveEvent : PubSubEvent { }
}
