/*
 * One parameter menu of a device's JSON template: its parameters (or, with referenceMenuId, those
 * of an IODD menu), an optional custom control, the dirty and invalid flags its overview tile
 * binds to and the command the tile runs when tapped. The name is looked up in DeviceDto.Locale
 * like ParameterDto's.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Newtonsoft.Json;

namespace DrateMex.Classes.GenericParameterization.Models
{
    public class ParameterMenuDto : INotifyPropertyChanged
    {
        private bool _isDirty;
        private bool _isInvalid;
        private ICommand _onClickedCommand;

        public event PropertyChangedEventHandler PropertyChanged;

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public Dictionary<string, string> NameLocaleMap { get; set; }

        public string Name
        {
            get
            {
                string name = "";
                NameLocaleMap?.TryGetValue(DeviceDto.Locale, out name);
                return name;
            }
        }

        [JsonProperty("parameters")]
        public List<ParameterDto> ParameterDtos { get; set; }

        [JsonProperty("customControl")]
        public CustomControlDto CustomControl { get; set; }

        [JsonProperty("referenceMenuId")]
        public string ReferenceMenuId { get; set; }

        [JsonIgnore]
        public bool ContainsDirtyChange => ParameterDtos?.Any(x => x.ReferencedDataModel?.IsDirty == true) == true;

        [JsonIgnore]
        public bool HasValidationError => ParameterDtos?.Any(x => x.ReferencedDataModel?.HasValidationError == true) == true;

        [JsonIgnore]
        public bool IsDirty
        {
            get => _isDirty;
            set
            {
                _isDirty = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDirty)));
            }
        }

        [JsonIgnore]
        public ICommand OnClickedCommand
        {
            get => _onClickedCommand;
            set
            {
                _onClickedCommand = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(OnClickedCommand)));
            }
        }

        [JsonIgnore]
        public bool IsInvalid
        {
            get => _isInvalid;
            set
            {
                _isInvalid = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsInvalid)));
            }
        }
    }
}
