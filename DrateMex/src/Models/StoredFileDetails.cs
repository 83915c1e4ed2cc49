/*
 * A stored file as the local storage list shows it: the fields of its FileDetails row, its kind
 * (a FileDetails.FileType value), whether the list shows its date above it (first file of a day)
 * and whether it is selected; a change of the selection shows at once.
 */
using System;
using System.ComponentModel;

namespace DrateMex.Models
{
    public class StoredFileDetails : INotifyPropertyChanged
    {
        private bool _isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public int ID { get; set; }

        public string Name { get; set; }

        public DateTime CreatedDate { get; set; }

        public long DataSizeInBytes { get; set; }

        public string DisplayPlugName { get; set; }

        public int fileType { get; set; }

        public bool IsDateVisible { get; set; }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}
