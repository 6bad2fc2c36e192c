namespace ElraVio.Vcp.Services
{
    /// <summary>
    /// Must be implemented by all services, that need to sent data to analytics
    /// </summary>
    public interface INamed
    {
        /// <summary>
        /// Read-only; implementers supply the name.
        /// </summary>
        string DisplayName { get; }
    }
}
