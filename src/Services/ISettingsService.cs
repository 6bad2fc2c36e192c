/*
 * Contract to save, load and create a default Settings object.
 */
using Newtonsoft.Json.Linq;

namespace ElraVio.Vcp.Services
{
    public interface ISettingsService
    {
        void SaveSettings(Settings settings);

        Settings LoadSettings();

        Settings GenerateDefault();
    }
}
