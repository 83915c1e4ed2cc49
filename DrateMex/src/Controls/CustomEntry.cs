/*
 * Entry of the app's forms: EntryWidth (full or half row) and ErrorState (the value failed its
 * check) are what the platform renderer draws the entry's underline from.
 */
using DrateMex.Classes;
using Xamarin.Forms;

namespace DrateMex.Controls
{
    public class CustomEntry : Entry
    {
        public static readonly BindableProperty EntryWidthProperty =
            BindableProperty.Create(nameof(EntryWidth), typeof(EntryWidthEnum), typeof(CustomEntry), EntryWidthEnum.Full);

        public static readonly BindableProperty ErrorStateProperty =
            BindableProperty.Create(nameof(ErrorState), typeof(bool), typeof(CustomEntry), false);

        public EntryWidthEnum EntryWidth
        {
            get => (EntryWidthEnum)GetValue(EntryWidthProperty);
            set => SetValue(EntryWidthProperty, value);
        }

        public bool ErrorState
        {
            get => (bool)GetValue(ErrorStateProperty);
            set => SetValue(ErrorStateProperty, value);
        }
    }
}
