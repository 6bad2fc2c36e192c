using Prism.Events;

namespace ElraVio.Vcp.Events
{
    /// <summary>
    /// Represents an instance of the SignedInEvent class
    /// </summary>
    public class SignedInEvent : PubSubEvent<string>
    {
    }
}
