/*
 * Contract for generating an avatar from a stored image identified by its guid, returning an int.
 */
using ElraVio.Vcp.Events;
using ElraVio.Vcp.NativeMethods;
using Newtonsoft.Json.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

namespace ElraVio.Vcp.Services
{
    /// <summary>
    /// Interface for avatar service
    /// </summary>
    public interface IAvatarService
    {
        int GenerateAvatar(string imageGuid);
    }
}
