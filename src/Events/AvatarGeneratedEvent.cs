using Prism.Events;

namespace ElraVio.Vcp.Events
{
    public struct AvatarGenerationStatus
    {
        public int code { get; set; }
        
        /// <summary>
        /// UUID
        /// </summary>
        public string uuid { get; set; }
    }

    /// <summary>
    /// Represents that event of recalculation of avatar
    /// </summary>
    public class AvatarGeneratedEvent : PubSubEvent<AvatarGenerationStatus>
    {
    }
}
