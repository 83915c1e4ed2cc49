/*
 * A bindable view-model for a popup dialog. It holds the title, caption, button labels, display
 * flags and results, and raises property-change notifications so a bound popup page can show them.
 * The constructors fill in defaults, using localized OK and Cancel labels where no button text is
 * given. PosCommand and NegCommand remove the top popup through Rg.Plugins.Popup, record the
 * outcome, set the finished flag and raise PopupPageClosed. A caller shows a popup bound to this
 * object, awaits WaitForUserInput, and then reads PosResult and TextResult.
 */
using System;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using DrateMex.Classes;
using DrateMex.Resources.Localization;

namespace DrateMex.Pages
{
    public class zennetraDialogObject : BasePageModel
    {
        private string _posButtonText;
        private string _negButtonText;
        private string _caption;
        /// <summary>
        /// Raised with null event args by both commands, after the popup is removed and the result
        /// fields are set.
        /// </summary>
        public EventHandler PopupPageClosed;
        /// <summary>
        /// Allows an optional leading minus, any digits, then an optional point with any digits.
        /// For example, "-12.5", "3." and the empty string match, while "12a" does not.
        /// </summary>
        private const string AngleRegex = @"^-?\d*(\.\d*)?$";
        private bool _isValidationRequired;
        private string _title;
        private bool _posResult;
        private string _textResult;
        private bool _isPosButtonIsDefault;
        private bool _isEntryAffordable;
        private bool _isCancelAvailable;
        private object _userData;
        /// <summary>
        /// Set only by the two commands and never reset. On a reused instance, WaitForUserInput
        /// returns at once after the first close.
        /// </summary>
        private bool _isFinished;

        private string _passwordfield;
        private bool _isBackgroundClickable;

        public bool IsValidationRequired
        {
            get
            {
                return _isValidationRequired;
            }
            set
            {
                if (_isValidationRequired == value) return;

                _isValidationRequired = value;
                RaisePropertyChanged(nameof(IsValidationRequired));
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                if (String.Equals(_title, value, StringComparison.Ordinal)) return;

                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public string Caption
        {
            get
            {
                return _caption;
            }
            set
            {
                if (String.Equals(_caption, value, StringComparison.Ordinal)) return;

                // Validation runs only if IsValidationRequired is already true when Caption is
                // assigned. The constructors assign Caption while it is still false, so their text
                // is stored unchecked.
                if (!string.IsNullOrEmpty(value) && IsValidationRequired)
                {
                    // A value that fails the pattern loses only its last character, as if one bad
                    // keystroke was typed. For example, "12.5" followed by "x" gives "12.5x",
                    // which is stored as "12.5". Pasting "ab" stores "a", which is not rechecked.
                    _caption = Regex.Match(value, AngleRegex).Success ? value : value.Remove(value.Length - 1, 1);
                }
                else
                {
                    _caption = value;
                }
                RaisePropertyChanged(nameof(Caption));
            }
        }


        public string PosButtonText
        {
            get { return _posButtonText; }
            set
            {
                if (String.Equals(_posButtonText, value, StringComparison.Ordinal)) return;

                // The equality check compares the raw value with the stored upper-cased text.
                // Setting "ok" again differs from "OK", so it raises PropertyChanged each time. A
                // null value that differs from the current text reaches ToUpper.
                _posButtonText = value.ToUpper();
                RaisePropertyChanged(nameof(PosButtonText));
            }
        }
        public string NegButtonText
        {
            get { return _negButtonText; }
            set
            {
                if (String.Equals(_negButtonText, value, StringComparison.Ordinal)) return;

                // Same rule as PosButtonText: the stored text is upper-cased with the current
                // culture, and the check compares the incoming value against that stored form.
                _negButtonText = value.ToUpper();
                RaisePropertyChanged(nameof(NegButtonText));
            }
        }

        public bool PosResult
        {
            get { return _posResult; }
            set
            {
                if (_posResult == value) return;

                _posResult = value;
                RaisePropertyChanged(nameof(PosResult));
            }
        }

        public string TextResult
        {
            get { return _textResult; }
            set
            {
                if (String.Equals(_textResult, value, StringComparison.Ordinal)) return;

                _textResult = value;
                RaisePropertyChanged(nameof(TextResult));
            }
        }

        public bool IsPosButtonIsDefault
        {
            get { return _isPosButtonIsDefault; }
            set
            {
                if (_isPosButtonIsDefault == value) return;

                _isPosButtonIsDefault = value;
                RaisePropertyChanged(nameof(IsPosButtonIsDefault));
            }
        }

        public bool IsEntryAffordable
        {
            get
            {
                return _isEntryAffordable;
            }
            set
            {
                if (_isEntryAffordable == value) return;

                _isEntryAffordable = value;
                RaisePropertyChanged(nameof(IsEntryAffordable));
            }
        }

        public bool IsCancelAvailable
        {
            get { return _isCancelAvailable; }
            set
            {
                if (_isCancelAvailable == value) return;

                _isCancelAvailable = value;
                RaisePropertyChanged(nameof(IsCancelAvailable));
            }
        }

        public object UserData
        {
            get
            {
                return _userData;
            }

            set
            {
                // The static object.Equals handles null on either side, so assigning null to a
                // null UserData raises nothing.
                if (Equals(_userData, value)) return;

                _userData = value;
                RaisePropertyChanged(nameof(UserData));
            }
        }

        public string PasswordField
        {
            get { return _passwordfield; }
            set
            {
                if (String.Equals(_passwordfield, value, StringComparison.Ordinal)) return;

                _passwordfield = value;
                RaisePropertyChanged(nameof(PasswordField));
            }
        }

        /// <summary>
        /// Leaves Caption empty and the cancel button unavailable, with localized OK and Cancel as
        /// the labels.
        /// </summary>
        public zennetraDialogObject()
        {
            Title = string.Empty;
            Caption = string.Empty;
            PosResult = false;
            TextResult = string.Empty;
            IsPosButtonIsDefault = true;
            this.IsEntryAffordable = false;
            IsCancelAvailable = false;
            this.PosButtonText = cmnLocalization.pvrResource.CmnDlgOK;
            this.NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel;
            this.PasswordField = string.Empty;

        }

        /// <summary>
        /// Uses the given text as the caption and keeps every other default from the parameterless
        /// constructor.
        /// </summary>
        public zennetraDialogObject(string Text)
        {
            Title = string.Empty;
            Caption = Text;
            PosResult = false;
            TextResult = string.Empty;
            IsPosButtonIsDefault = true;
            this.IsEntryAffordable = false;
            IsCancelAvailable = false;
            this.PosButtonText = cmnLocalization.pvrResource.CmnDlgOK;
            this.NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel;
            this.PasswordField = string.Empty;
        }

        public zennetraDialogObject(string Title, string Text)
        {
            this.Title = Title;
            this.Caption = Text;
            this.PosResult = false;
            this.TextResult = string.Empty;
            this.IsPosButtonIsDefault = true;
            this.IsEntryAffordable = false;
            this.IsCancelAvailable = false;
            this.PosButtonText = cmnLocalization.pvrResource.CmnDlgOK;
            this.NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel;
            this.PasswordField = string.Empty;
        }

        /// <summary>
        /// Takes a custom positive label but keeps IsCancelAvailable false, so the localized cancel
        /// text is set yet not offered.
        /// </summary>
        public zennetraDialogObject(string Title, string Text, string PosBtnText)
        {
            this.Title = Title;
            this.Caption = Text;
            this.PosResult = false;
            this.TextResult = string.Empty;
            this.IsPosButtonIsDefault = true;
            this.IsEntryAffordable = false;
            this.IsCancelAvailable = false;
            this.PosButtonText = PosBtnText;
            this.NegButtonText = cmnLocalization.pvrResource.CmnDlgCancel;
            this.PasswordField = string.Empty;

        }

        /// <summary>
        /// Of the constructors, only this one and the five-argument one set IsCancelAvailable to
        /// true, because here the caller supplies a negative label.
        /// </summary>
        public zennetraDialogObject(string Title, string Text, string PosBtnText, string NegBtnText)
        {
            this.Title = Title;
            this.Caption = Text;
            this.PosResult = false;
            this.TextResult = string.Empty;
            this.IsPosButtonIsDefault = true;
            this.IsEntryAffordable = false;
            this.IsCancelAvailable = true;
            this.PosButtonText = PosBtnText;
            this.NegButtonText = NegBtnText;
            this.PasswordField = string.Empty;

        }

        /// <summary>
        /// Same as the four-argument form, plus an initial PasswordField value.
        /// </summary>
        public zennetraDialogObject(string Title, string Text, string PosBtnText, string NegBtnText, string Passwordfield)
        {
            this.Title = Title;
            this.Caption = Text;
            this.PosResult = false;
            this.TextResult = string.Empty;
            this.IsPosButtonIsDefault = true;
            this.IsEntryAffordable = false;
            this.IsCancelAvailable = true;
            this.PosButtonText = PosBtnText;
            this.NegButtonText = NegBtnText;
            this.PasswordField = Passwordfield;

        }


        /// <summary>
        /// Polls the finished flag every 100 ms instead of awaiting a signal. It always returns
        /// true, so the user's choice must be read from PosResult. If neither command ever runs,
        /// the task never completes.
        /// </summary>
        public async Task<bool> WaitForUserInput()
        {
            while (!_isFinished)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(100));
            }

            return true;
        }

        public Command NegCommand
        {
            get
            {
                // Each read of the property builds a new Command. Inside, the popup is popped
                // first and the result fields are set before _isFinished. A waiter that resumes on
                // the flag therefore already sees the final values.
                return new Command(async () =>
                {
                    ExtensionMethodHelper.WriteCustomLogsToConsole("Cancel button tapped", "NegCommand");
                    await PopupNavigation.Instance.PopAsync(true);
                    PosResult = false;
                    // Cancel clears any text the user entered, so callers get an empty TextResult
                    // on the negative path.
                    TextResult = "";
                    _isFinished = true;
                    PopupPageClosed?.Invoke(this, null);
                });
            }
        }
        public Command PosCommand
        {
            get
            {
                // Unlike NegCommand, this leaves TextResult as the bound page last set it, so
                // entered text survives the positive path.
                return new Command(async () =>
                {
                    ExtensionMethodHelper.WriteCustomLogsToConsole("OK button tapped", "PosCommand");
                    await PopupNavigation.Instance.PopAsync(true);
                    ExtensionMethodHelper.WriteCustomLogsToConsole("Confirmation popped up", "PosCommand");
                    PosResult = true;
                    // PosResult is assigned before this flag, so WaitForUserInput cannot resume
                    // while PosResult still holds its old value.
                    _isFinished = true;
                    PopupPageClosed?.Invoke(this, null);
                });
            }
        }

        /// <summary>
        /// No constructor assigns this, so it stays false unless a caller sets it.
        /// IsValidationRequired behaves the same way.
        /// </summary>
        public bool IsBackgroundClickable
        {
            get { return _isBackgroundClickable; }
            set
            {
                if (_isBackgroundClickable == value)
                    return;
                _isBackgroundClickable = value;
                RaisePropertyChanged("IsBackgroundClickable");
            }
        }
    }
}
