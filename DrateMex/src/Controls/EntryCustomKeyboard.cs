/*
 * Entry whose typed text is also sent to the page model through MessagingCenter
 * (CustomKeyboardEntryNewTextMessage with EntryName and EntryText), so the model learns which of
 * its entries changed. It is sent on the next main-loop turn and only while it still stands: a text
 * the model has corrected in the meantime (written back through the binding) is not sent again.
 */
using System.Collections.Generic;
using DrateMex.Classes;
using DrateMex.Classes.Messages;
using Xamarin.Forms;

namespace DrateMex.Controls
{
    public class EntryCustomKeyboard : CustomEntry
    {
        public static readonly BindableProperty EntryNameProperty =
            BindableProperty.Create(nameof(EntryName), typeof(string), typeof(EntryCustomKeyboard));

        public EntryCustomKeyboard()
        {
            TextChanged += OnTextChanged;
        }

        public string EntryName
        {
            get => (string)GetValue(EntryNameProperty);
            set => SetValue(EntryNameProperty, value);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (Text == e.NewTextValue)
                    MessagingCenter.Send(new CustomKeyboardEntryNewTextMessage(), Constants.MessagingKeyCustomKeyboardText,
                        new Dictionary<string, object> { { "EntryName", EntryName }, { "EntryText", e.NewTextValue } });
            });
        }
    }
}
