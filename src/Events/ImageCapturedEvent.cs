using Prism.Events;

namespace ElraVio.Vcp.Events
{
    /// <summary>
    /// Represents an instance of the ImageCapturedEvent class
    /// </summary>
    public class ImageCapturedEvent : PubSubEvent<string>
    {
    }
}
