/*
 * Wraps a DirectShow video device for a selectable list. The constructor copies the device's name,
 * the device itself is excluded from JSON, and Name and IsSelected notify bound views through the
 * base class.
 */
using AbCommons.ViewModels;
using DirectShowLib;
using Newtonsoft.Json;

namespace Schirmvideo.Model
{
    public class VideoDeviceModel : BaseViewModel
    {
        private bool _isSelected;
        private string _name;

        [JsonIgnore]
        public DsDevice VideoDevice { get; set; }

        public VideoDeviceModel(DsDevice device)
        {
            VideoDevice = device;
            // A null device is accepted. Name then stays null, and later assignment can still set
            // it.
            if (device != null) 
                Name = device.Name;
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Only a real change of selection raises a notification.
                if (_isSelected == value)
                    return;
                _isSelected = value;
                InvokePropertyChanged(nameof(IsSelected));
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                InvokePropertyChanged(nameof(Name));
            }
        }
    }
}
