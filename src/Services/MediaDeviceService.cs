using DirectShowLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using WPFMediaKit.DirectShow.Controls;
using WPFMediaKit.DirectShow.MediaPlayers;

namespace ElraVio.Vcp.Services
{
    public class MediaDeviceService : IMediaDeviceService
    {
        public List<String> GetMicrophones()
        {

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SoundDevice");
            foreach (ManagementObject device in searcher.Get())
            {
                foreach (PropertyData property in device.Properties)
                {
                    System.Console.Out.WriteLine($"{property.Name}:{property.Value}");
                }
            }
            var result = new List<string>();
            return result;
        }
        public List<String> GetWebcams()
        {         
            return MultimediaUtil.VideoInputDevices.Select(d => d.DevicePath).ToList();
        }       
    }
}
