using Prism.Events;
namespace ElraVio.Vcp.Events
{
    /// <summary>
    /// Represents an instance of the AvatarGenerationRequestedEvent class
    /// </summary>
    public class AvatarGenerationRequestedEvent : PubSubEvent<string>
    {
    }
}
