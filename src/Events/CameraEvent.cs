using Prism.Events;

namespace ElraVio.Vcp.Events
{
    /// <summary>
    /// Represents an instance of the CameraEvent class
    /// </summary>
    public class CameraEvent : PubSubEvent<string>
    {
    }
}
