/*
 * A row of a list with a title and a subtitle (file details, device information, files menu);
 * SequenceNumber orders the device information rows.
 */
using System;
using System.ComponentModel;

namespace DrateMex.Models
{
    public class MenuItem : INotifyPropertyChanged
    {
        private string _subTitle;

        public event PropertyChangedEventHandler PropertyChanged;

        public MenuItem()
        {
        }

        public MenuItem(string title, string subTitle)
        {
            Title = title;
            _subTitle = subTitle;
        }

        public string Title { get; set; }

        public int SequenceNumber { get; set; }

        public string SubTitle
        {
            get => _subTitle;
            set
            {
                if (string.Equals(_subTitle, value, StringComparison.Ordinal))
                {
                    return;
                }

                _subTitle = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SubTitle)));
            }
        }
    }
}
