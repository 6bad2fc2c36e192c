using Prism.Events;

namespace ElraVio.Vcp.Events
{
    /// <summary>
    /// Represents an instance of the CancelImagePollingEvent class
    /// </summary>
    internal class CancelImagePollingEvent : PubSubEvent { }
}
