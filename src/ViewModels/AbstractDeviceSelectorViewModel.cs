/*
 * Keeps a camera index and a microphone index in step across every view model derived from this
 * class, using the Prism DeviceChangedEvent as the channel. Setting SelectedCamIndex or
 * SelectedMicIndex publishes both indices with this instance as sender. Every other instance
 * receives them through AbstractDeviceChangedHandler and copies them into its fields without
 * publishing again. The device name lists are static, so ResetDevices refills one pair of lists
 * shared by all instances. ReadSettings and FillSettings translate between indices into those
 * lists and the names stored in Settings.
 */
using ElraVio.Vcp.Events;
using ElraVio.Vcp.Services;
using ElraVio.Vcp.Views.Dialogs;
using log4net;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Services.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ElraVio.Vcp.ViewModels {
    public abstract class AbstractDeviceSelectorViewModel: BindableBase {
        private readonly ICameraPluginService _cameraPluginService;
        private readonly IEventAggregator _eventAggregator;
        /// <summary>
        /// Static, so every instance binds to the same two collections, and clearing them in one
        /// instance empties them for all.
        /// </summary>
        static ObservableCollection<string> _cameras = new ObservableCollection<string>();
        static ObservableCollection<string> _microphones = new ObservableCollection<string>();
        public static ObservableCollection<string> Cameras { get => _cameras; set => _cameras = value; }
        public static ObservableCollection<string> Microphones { get => _microphones; set => _microphones = value; }
        private int _selectedMicIndex;
        private int _selectedCamIndex;

        /// <summary>
        /// Subscribes the private filter rather than DeviceChangedHandler itself, so that events
        /// this instance published are dropped on arrival.
        /// </summary>
        public AbstractDeviceSelectorViewModel(ICameraPluginService cameraPluginService,  IEventAggregator eventAggregator) {
            _cameraPluginService = cameraPluginService;
            _eventAggregator = eventAggregator;
            _eventAggregator.GetEvent<DeviceChangedEvent>().Subscribe(AbstractDeviceChangedHandler);
        }
 
        /// <summary>
        /// Writes the fields directly instead of going through the setters, so receiving an event
        /// never publishes a new one and two instances cannot bounce a change back and forth.
        /// Negative indices are ignored, and a notification is raised only when the value differs.
        /// </summary>
        public void DeviceChangedHandler(DeviceChangedEventData data) {
           
            if (_selectedCamIndex != data.CamIdx && data.CamIdx >= 0 ) {
                _selectedCamIndex = data.CamIdx;
                RaisePropertyChanged(nameof(SelectedCamIndex));
            }
            if (_selectedMicIndex != data.MicIdx && data.MicIdx >= 0) {
                _selectedMicIndex = data.MicIdx;
                RaisePropertyChanged(nameof(SelectedMicIndex));
            }
        }

        private void RaiseDeviceChanged() {
            var data = new DeviceChangedEventData {
                MicIdx = _selectedMicIndex,
                CamIdx = _selectedCamIndex,
                Sender = this,
            };
            _eventAggregator.GetEvent<DeviceChangedEvent>().Publish(data);

        }

        private void AbstractDeviceChangedHandler( DeviceChangedEventData data ) {
            if (data.Sender == this) {
                return;
            }
            DeviceChangedHandler(data);
        }


        /// <summary>
        /// Publishes on every set, even when the value is unchanged, and does so before raising the
        /// local property change.
        /// </summary>
        public int SelectedMicIndex {
            get => _selectedMicIndex;
            set {
                _selectedMicIndex = value;
                RaiseDeviceChanged();
                RaisePropertyChanged("SelectedMicIndex");
            }
        }
        public int SelectedCamIndex {
            get => _selectedCamIndex;
            set {
                _selectedCamIndex = value;
                RaiseDeviceChanged();
                RaisePropertyChanged("SelectedCamIndex");
            }
        }
        
        public void ResetDevices(Settings settings)
        {
            Cameras.Clear();
            Microphones.Clear();

            // Index 0 of each list is the disabled entry added first. The plugin's devices follow,
            // minus any whose name equals the virtual camera name after ToUpper on both sides, so
            // letter case does not matter in that match.
            var devices = _cameraPluginService.GetDevices(Services.DeviceType.WebCams);
            Cameras.Add(Settings.DisabledDeviceName);
            Cameras.AddRange(devices.Where(c => !c.ToUpper().Equals(_cameraPluginService.GetVirtualCameraName().ToUpper())));

            var mics = _cameraPluginService.GetDevices(Services.DeviceType.Microphones);
            Microphones.Add(Settings.DisabledDeviceName);
            Microphones.AddRange(mics.Where(m => !m.ToUpper().Equals(_cameraPluginService.GetVirtualCameraName().ToUpper())));
            

            if (settings != null) {
                ReadSettings(settings);
            }
        }

        public virtual void ReadSettings(Settings settings)
        {
            // IndexOf gives -1 for a name not in the list, and the current selection is then kept.
            // A found name goes through the setter, so it is also published to the other
            // instances.
            int camIdx = Cameras.IndexOf(settings.camera_name);
            int micIdx = Microphones.IndexOf(settings.microphone_name);
            if (camIdx >= 0) {
                SelectedCamIndex = camIdx;
            }
            if(micIdx >= 0) {
                SelectedMicIndex = micIdx;
            }
        }

        /// <summary>
        /// An index outside the list leaves the name empty, and an empty name never overwrites the
        /// value already in settings; with two cameras and SelectedCamIndex 5, camera_name stays as
        /// it was.
        /// </summary>
        public virtual void FillSettings(Settings settings) {
            string cam = "";
            string mic = "";
            if(SelectedCamIndex >=0 && SelectedCamIndex < Cameras.Count) {
                cam = Cameras[SelectedCamIndex];
            }
            if (SelectedMicIndex >= 0 && SelectedMicIndex < Microphones.Count) {
                mic = Microphones[SelectedMicIndex];
            }
            if (!string.IsNullOrEmpty(mic)) {
                settings.microphone_name = mic;
            }
            if (!string.IsNullOrEmpty(cam)) {
                settings.camera_name = cam;
            }
        }
    }
}
