/*
 * Holds one audio endpoint for selection in the UI. The NAudio device, its data-flow direction and
 * the DirectShow flag are kept out of JSON, while Name and IsSelected are serialized and raise
 * change notifications.
 */
using System.Text.Json.Serialization;
using AbCommons.ViewModels;
using NAudio.CoreAudioApi;

namespace Schirmvideo.ViewModel.ViewModels
{
    public class AudioDeviceModel : BaseViewModel
    {
        private bool _isSelected;
        private string _name;

        [JsonIgnore] public MMDevice AudioDevice { get; set; }

        [JsonIgnore] public DataFlow Category { get; set; }

        [JsonIgnore] public bool IsDirectShowCompatible { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Skips the notification when the value is unchanged.
                if (_isSelected == value) return;
                _isSelected = value;
                InvokePropertyChanged(nameof(IsSelected));
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                InvokePropertyChanged(nameof(Name));
            }
        }
    }
}
