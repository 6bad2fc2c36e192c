/*
 * Lists capture devices: webcams through the WPFMediaKit DirectShow helper, identified by device
 * path, and sound devices through a WMI query.
 */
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

            // Queries WMI for sound devices and writes each device's properties to the console as
            // name:value pairs. The list returned afterwards is empty.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_SoundDevice"))
            using (ManagementObjectCollection devices = searcher.Get())
            foreach (ManagementObject device in devices)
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
            // Yields one device path per video input the helper reports, not friendly names.
            return MultimediaUtil.VideoInputDevices.Select(d => d.DevicePath).ToList();
        }       
    }
}
