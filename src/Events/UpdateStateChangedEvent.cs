using Prism.Events;

namespace ElraVio.Vcp.Events
{
    /// <summary>
    /// Represents an event of changed update state
    /// </summary>
    public class UpdateStateChangedEvent : PubSubEvent<UpdatingState>
    {
        public UpdateStateChangedEvent()
        {
        }
    }
}
