using Prism.Events;

namespace ElraVio.Vcp.Events
{
    /// <summary>
    /// Represents an instance of the SignedOutEvent class
    /// </summary>
    public class SignedOutEvent : PubSubEvent { }
}
