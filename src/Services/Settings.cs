/*
 * Holds the user's device and media choices as public fields named like their JSON keys, and
 * converts them between in-memory and stored form. Encode and Decode each return a new copy in
 * which only the camera and microphone names change. Those names are stored as Base64 of their
 * UTF-16 bytes, and the Disabled placeholder is stored as the encoding of an empty string.
 */
using System;
using System.Text;

namespace ElraVio.Vcp.Services
{
    public class Settings
    {
        public static string DisabledDeviceName
        {
            get
            {
                return "Disabled";
            }
        }
        public string camera_name;
        public string microphone_name;   
        public string background_file;
        public string avatar_directory;
        public bool record_video;


        private string Encode64(string str)
        {
            if (str == null)
            {
                return null;
            }
            var bytes = System.Text.Encoding.Unicode.GetBytes(str);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Throws FormatException when the stored value is not valid Base64.
        /// </summary>
        private string Decode64(string data)
        {
            if (data == null)
            {
                return null;
            }
            byte[] temp = Convert.FromBase64String(data);
            return Encoding.Unicode.GetString(temp);
        }
        public Settings Encode()
        {
            // A null camera or microphone name stays null, because Encode64 passes null through.
            return new Settings
            {
                background_file = background_file,
                avatar_directory = avatar_directory,
                camera_name = camera_name == DisabledDeviceName ? Encode64("") : Encode64(camera_name),
                microphone_name = microphone_name == DisabledDeviceName ? Encode64("") : Encode64(microphone_name),
                record_video = record_video
            };
        }
        

        public Settings Decode()
        {
            var result = new Settings();
            result.background_file = background_file;
            result.avatar_directory = avatar_directory;
            result.camera_name = Decode64(camera_name);
            result.microphone_name = Decode64(microphone_name);
            result.record_video = record_video;
            // Only an empty decoded name maps back to Disabled, so a null stored name stays null.
            if (result.camera_name == "")
            {
                result.camera_name = DisabledDeviceName;
            }
            if (result.microphone_name == "")
            {
                result.microphone_name = DisabledDeviceName;
            }
            return result;
        }
    }
}
