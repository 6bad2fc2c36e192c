using Prism.Events;

namespace ElraVio.Vcp.Events
{
    /// <summary>
    /// Represents an instance of the DeviceChangedEvent class
    /// </summary>
    public class DeviceChangedEvent : PubSubEvent<DeviceChangedEventData>
    {
    }

    public class DeviceChangedEventData
    {
        public int MicIdx;
        public int CamIdx;
        public object Sender;
    }
}
