using Prism.Events;

namespace ElraVio.Vcp.Events
{
    /// <summary>
    /// Represents an event that updates were requested by user
    /// </summary>
    public class UpdateRequestedByUserEvent : PubSubEvent
    {
    }
}
