/*
 * Represents one audio device in a selectable list. The encoder device is excluded from JSON, and
 * Name and IsSelected notify bound views through the base class.
 */
using AbCommons.ViewModels;
using Microsoft.Expression.Encoder.Devices;
using Newtonsoft.Json;

namespace Schirmvideo.Model
{
    public class AudioDeviceModel : BaseViewModel
    {
        private bool _isSelected;
        private string _name;

        [JsonIgnore]
        public EncoderDevice AudioEncoderDevice { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // The early return means writing the same selection back raises no notification,
                // while Name notifies on every set.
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
