/*
 * Replaces the system soft keyboard for Forms entries with an in-app KeyboardView and tints each
 * entry's underline by focus and error state. The KeyboardView is added once to the activity's
 * root layout and shared by every entry. A Keyboard property change attaches focus, text, click
 * and touch handlers to the native EditText and loads a numeric or symbol layout. Gaining focus
 * points the shared view's listener at this renderer and slides the view in, and losing focus
 * swaps in a NullListener and hides it. OnKey turns each key code into a key-down event and
 * dispatches it to the focused EditText.
 */
using System;
using System.ComponentModel;
using Android.Graphics.Drawables;
using Android.Widget;
using altaLin.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using DrateMex.Classes;
using DrateMex.Controls;
using Android.Content;
using Android.Views;
using Android.InputMethodServices;
using Android.Runtime;
using Android.Text;
using Keyboard = Android.InputMethodServices.Keyboard;

[assembly: ExportRenderer(typeof(Entry), typeof(EntryRendererAndroid))]
namespace altaLin.Droid.Renderers
{
    
    public class EntryRendererAndroid : EntryRenderer, KeyboardView.IOnKeyboardActionListener
    {
        /// <summary>
        /// Context from the constructor, used for system services, keyboard XML and animations.
        /// </summary>
        private Context context;
        private EntryCustomKeyboard entryWithCustomKeyboard;
        private KeyboardView mKeyboardView;     //keyboard view to display
        private Keyboard mKeyboard;             //keyboard object with all symbols
        /// <summary>
        /// Input type that EditText_Touch and OnKey restore after clearing it: the Forms keyboard's
        /// input type plus no-suggestions, set when handlers are attached.
        /// </summary>
        private InputTypes inputTypeToUse;
        /// <summary>
        /// Set by OnKey before a key event is dispatched and reset after, so EditText_TextChanged
        /// can tell typing on the custom keyboard from text set by other code.
        /// </summary>
        private bool keyPressed;
        /// <summary>
        /// Elements from the latest OnElementChanged, cast to EntryCustomKeyboard, so either is
        /// null for a plain Entry or a detached renderer. UpdateKeyboard replays these two as a
        /// change event.
        /// </summary>
        private EntryCustomKeyboard newCustomEntryKeyboard;
        private EntryCustomKeyboard oldCustomEntryKeyboard;
        public EntryRendererAndroid(Context context) : base(context)
        {
            this.context = context;
        }
        /// <summary>
        /// With a new element present it wires the EditText to the custom keyboard, and with an old
        /// one it removes the same handlers. Creating the keyboard here always loads the symbol
        /// layout, which UpdateKeyboard may replace afterwards.
        /// </summary>
        private void ChangeToCustomizedHexKeyboard(ElementChangedEventArgs<Entry> e)
        {
            if (e.NewElement != null)
            {
                entryWithCustomKeyboard = newCustomEntryKeyboard;
                CreateCustomKeyboard();
                // Example: a Numeric Forms keyboard maps to a number input type, ORed with
                // TextFlagNoSuggestions so no suggestion strip is requested.
                inputTypeToUse = entryWithCustomKeyboard.Keyboard.ToInputType() | InputTypes.TextFlagNoSuggestions;
                Control.FocusChange -= Control_FocusChange;
                Control.TextChanged -= EditText_TextChanged;
                Control.Click -= EditText_Click;
                Control.Touch -= EditText_Touch;
                Control.FocusChange += Control_FocusChange;//when EditText (child view) looses focus
                Control.TextChanged += EditText_TextChanged;//handle change text in EditText
                Control.Click += EditText_Click;//handle click on EditText
                Control.Touch += EditText_Touch;//handle touch on EditText
                Control.SetTextIsSelectable(true);//make Entry selectable
                Control.SetCursorVisible(true);//set cursor available
            }
            if (e.OldElement != null && e.NewElement == null)
            {
                Control.FocusChange -= Control_FocusChange;
                Control.TextChanged -= EditText_TextChanged;
                Control.Click -= EditText_Click;
                Control.Touch -= EditText_Touch;
            }
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            // Stored so UpdateKeyboard can later rebuild the change arguments.
            newCustomEntryKeyboard = e.NewElement as EntryCustomKeyboard;
            oldCustomEntryKeyboard = e.OldElement as EntryCustomKeyboard;
            Control.SetPadding(20, 10, 20, 10); //set Entry Control padding
            Control.SetBackgroundColor(Util.GetColor("SelectedButtonBackgroundColor").ToAndroid());

            if (Control != null)
            {
                // Only the first attach, with no old element, sets the cursor and underline. A
                // renderer moved to another element stops here.
                if (Control == null || Element == null || e.OldElement != null)
                    return;

                // Any element other than an EntryCustomKeyboard stops here, so the styling below
                // only runs for that control type.
                if (!(Element is EntryCustomKeyboard))
                    return;

                // SetTextCursorDrawable exists from API 29. On older versions the same drawable id
                // is written through JNI into TextView's int field mCursorDrawableRes.
                if ((int)Android.OS.Build.VERSION.SdkInt >= 29) // Android 10 (Q)/11 (R)
                {
                    Control.SetTextCursorDrawable(Resource.Drawable.CursorColor);
                }
                else
                {
                    IntPtr textViewClass = Android.Runtime.JNIEnv.FindClass(typeof(TextView));
                    IntPtr cursorDrawableResField = Android.Runtime.JNIEnv.GetFieldID(textViewClass, "mCursorDrawableRes", "I");
                    Android.Runtime.JNIEnv.SetField(Control.Handle, cursorDrawableResField, Resource.Drawable.CursorColor);
                }

                UpdateBottomLine();
            }


        }


        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // A focus or error-state change recolors the underline and text. A Keyboard change
            // rebuilds the custom keyboard and its handlers.
            if (e.PropertyName == InputView.IsFocusedProperty.PropertyName || e.PropertyName == EntryCustomKeyboard.ErrorStateProperty.PropertyName)
            {
                UpdateBottomLine();
            }
            if (e.PropertyName == InputView.KeyboardProperty.PropertyName)
            {
                UpdateKeyboard();
            }
        }
        private void UpdateKeyboard()
        {
            // The change arguments come from the stored elements, so handlers are attached only
            // when the current element is an EntryCustomKeyboard.
            ChangeToCustomizedHexKeyboard(new ElementChangedEventArgs<Entry>(oldCustomEntryKeyboard, newCustomEntryKeyboard));

            // This must run after ChangeToCustomizedHexKeyboard, because that step always loads
            // the symbol layout. Numeric then swaps in the numbers layout, and any other keyboard
            // keeps symbols.
            if (Element.Keyboard == Xamarin.Forms.Keyboard.Numeric)
            {
                mKeyboard = new Keyboard(context, Resource.Xml.numbersCustom);
                SetCurrentKeyboard();
            }
            else
            {
                mKeyboard = new Keyboard(context, Resource.Xml.symbols_custom);
                SetCurrentKeyboard();
            }
        }
        /// <summary>
        /// Picks FocusedLineColor or LineColor from the element's IsFocused. ErrorState then
        /// overrides that with the EntryErrorLineColor resource and gives the text the same color.
        /// Example: a focused entry with ErrorState true gets the error color, not
        /// FocusedLineColor. A missing resource key or a wrong element type throws, and the
        /// exception is only logged.
        /// </summary>
        private void UpdateBottomLine()
        {
            try
            {
                var entry = (EntryCustomKeyboard)Element;

                Android.Graphics.Color lineColor;

                if (entry.IsFocused) //focused line color unless not focused
                {
                    lineColor = entry.FocusedLineColor.ToAndroid();
                }
                else
                {
                    lineColor = entry.LineColor.ToAndroid();
                }

                if (entry.ErrorState)
                {
                    lineColor = ((Color)Application.Current.Resources["EntryErrorLineColor"]).ToAndroid();
                    entry.TextColor = (Color)Application.Current.Resources["EntryErrorLineColor"];
                }
                else
                {
                    entry.TextColor = (Color)Application.Current.Resources["EntryTextColor"];
                }

                Control.Background.SetColorFilter(lineColor, Android.Graphics.PorterDuff.Mode.SrcAtop);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }
        /// <summary>
        /// Same coloring as UpdateBottomLine(), but the focus flag comes from the native focus
        /// event instead of the element's IsFocused property.
        /// </summary>
        private void UpdateBottomLine(bool IsFocussed)
        {
            try
            {
                var entry = (EntryCustomKeyboard)Element;

                Android.Graphics.Color lineColor;

                if (IsFocussed) //focused line color unless not focused
                {
                    lineColor = entry.FocusedLineColor.ToAndroid();
                }
                else
                {
                    lineColor = entry.LineColor.ToAndroid();
                }

                if (entry.ErrorState)
                {
                    lineColor = ((Color)Application.Current.Resources["EntryErrorLineColor"]).ToAndroid();
                    entry.TextColor = (Color)Application.Current.Resources["EntryErrorLineColor"];
                }
                else
                {
                    entry.TextColor = (Color)Application.Current.Resources["EntryTextColor"];
                }

                Control.Background.SetColorFilter(lineColor, Android.Graphics.PorterDuff.Mode.SrcAtop);
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }
        /// <summary>
        /// Marks the Forms focus request as handled and moves native focus directly, which in turn
        /// raises Control_FocusChange.
        /// </summary>
        protected override void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs e)
        {
            e.Result = true;
            if (e.Focus)
            {
                Control.RequestFocus();
            }
            else
            {
                Control.ClearFocus();
            }

        }
        /// <summary>
        /// Handling when Entry Control looses/gain focus
        /// if focus gained then Create (for text input) and Display the keyboad
        /// if focus is lost then hide keyboard
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">Keyboard event</param>
        void Control_FocusChange(object sender, FocusChangeEventArgs e)
        {
            try
            {
                // Turns a null Text into an empty string so the Length check in
                // EditText_TextChanged sees zero.
                if (Control.Text == null)
                {
                    Control.Text = string.Empty;
                }
                if (e.HasFocus)
                {
                    // All entries in the activity share one KeyboardView, so the focused renderer
                    // takes over its listener. On blur the NullListener stops keys from reaching
                    // this renderer.
                    mKeyboardView.OnKeyboardActionListener = this;
                    //Create keyboard for text input
                    if (Element.Keyboard == Xamarin.Forms.Keyboard.Text)
                    {
                        // Recreating also resets the shared view to the symbol layout and hides
                        // it, so the show call that follows animates it in.
                        CreateCustomKeyboard();
                    }
                    ShowKeyboardWithAnimation();
                    UpdateBottomLine(true);
                }
                else
                {
                    mKeyboardView.OnKeyboardActionListener = new NullListener();
                    HideKeyboardView();
                    UpdateBottomLine(false);
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }
        /// <summary>
        /// Disable showing of soft input keyboad
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void EditText_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
        {
            try
            {
                //hide keyboard as we are using the keyboard widget
                HideKeyboard();
                // If the text is non-empty while no custom key is being handled, for example a
                // bound value set from code, the entry loses focus. OnKey sets keyPressed first,
                // so typing keeps focus.
                if (Control.Text.Length > 0 && !keyPressed)
                {
                    Control.ClearFocus();
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }
        /// <summary>
        /// If keyboard is hidden and user click on EditText show the keyboard with animation
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void EditText_Click(object sender, EventArgs e)
        {
            ShowKeyboardWithAnimation();
        }
        /// <summary>
        /// Handlin touch event on EditText to disable soft input on user touch
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void EditText_Touch(object sender, Android.Views.View.TouchEventArgs e)
        {
            try
            {
                //disable showing of soft keyboard on touch
                Control.InputType = InputTypes.Null;
                // With the input type cleared, the EditText still handles the touch for cursor
                // placement and selection without asking for the system keyboard. The real input
                // type is then restored, and the event is marked handled so it is not processed
                // again.
                Control.OnTouchEvent(e.Event);
                Control.InputType = inputTypeToUse;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }
        /// <summary>
        /// Method that hide soft input
        /// </summary>
        public void HideKeyboard()
        {
            // Hides any system input method attached to this EditText's window.
            var inputMethodManager = Control.Context.GetSystemService(Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
            inputMethodManager.HideSoftInputFromWindow(Control.WindowToken, 0);
        }
        /// <summary>
        /// Method to create Custom keyboard and keyboard view on focus change
        /// </summary>
        private void CreateCustomKeyboard()
        {
            try
            {
                var activity = this.Context.GetActivity(); //activity
                // The keyboard is looked up by id in the first child of the activity's content
                // frame, so every entry on the screen reuses one KeyboardView instead of adding
                // its own.
                var view = (ViewGroup)((ViewGroup)activity.Window.DecorView.FindViewById(Android.Resource.Id.Content)).GetChildAt(0); //get child of Content

                mKeyboardView = view.FindViewById<KeyboardView>(Resource.Id.keyboard_view);

                if (mKeyboardView == null)
                {//if we did not find keyboardview
                 //create keyboard view and inflate it
                    mKeyboardView = (KeyboardView)activity.LayoutInflater.Inflate(Resource.Layout.Keyboard, null);
                    mKeyboardView.Id = Resource.Id.keyboard_view;
                    mKeyboardView.Focusable = true;
                    mKeyboardView.FocusableInTouchMode = true;
                    mKeyboardView.Release += (sender, e) => { };//this is required when user clicks Done to hide keyboard :)

                    //create layout parameters that show keyboard on the botton (rule AlignParentBottom)
                    Android.Widget.RelativeLayout.LayoutParams lp = new Android.Widget.RelativeLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    // AlignParentBottom only takes effect when that root child is a
                    // RelativeLayout.
                    lp.AddRule(LayoutRules.AlignParentBottom);

                    view.AddView(mKeyboardView, lp);
                }

                // Runs for both a found and a newly inflated view, so the keyboard stays hidden
                // until an entry gains focus. The symbol layout is always loaded here.
                HideKeyboardView();//by default keyboard is hidden until we focus on EditText
                mKeyboard = new Keyboard(context, Resource.Xml.symbols_custom);
                SetCurrentKeyboard();
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }
        private void SetCurrentKeyboard()
        {
            if (mKeyboardView != null)
            {
                mKeyboardView.Keyboard = mKeyboard;
            }
        }
        /// <summary>
        /// Method that display keyboard with animation, we already hide soft input keyboard
        /// </summary>
        private void ShowKeyboardWithAnimation()
        {
            try
            {
                // Only a hidden view is animated in. A click on an entry whose keyboard is already
                // showing changes nothing.
                if (mKeyboardView.Visibility == ViewStates.Gone)
                {
                    var inputMethodManager = context.GetSystemService(Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
                    inputMethodManager.HideSoftInputFromWindow(Control.WindowToken, 0);//hide soft input
                    // Clearing the input type keeps the system keyboard from opening while the
                    // custom one is shown.
                    Control.InputType = InputTypes.Null;
                    Android.Views.Animations.Animation animation = Android.Views.Animations.AnimationUtils.LoadAnimation(context, Resource.Animation.in_from_bottom);
                    mKeyboardView.Animation = animation;
                    mKeyboardView.Enabled = true;
                    mKeyboardView.Visibility = ViewStates.Visible;
                }
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }
        /// <summary>
        /// Method that hide keyboard view
        /// </summary>
        private void HideKeyboardView()
        {
            // Also clears the input type, which OnKey and EditText_Touch later restore.
            mKeyboardView.Visibility = Android.Views.ViewStates.Gone;
            mKeyboardView.Enabled = false;
            Control.InputType = InputTypes.Null;
        }

        /// <summary>
        /// On key pressed handling to dispatch Key Event to parent
        /// </summary>
        /// <param name="primaryCode"></param>
        /// <param name="keyCodes"></param>
        public void OnKey([GeneratedEnum] Keycode primaryCode, [GeneratedEnum] Keycode[] keyCodes)
        {
            try
            {
                // Keys are ignored unless this entry's EditText is focused, because the shared
                // view may still report to a renderer that has lost focus.
                if (Control.IsFocused == false)
                    return;
                keyPressed = true;
                //primaryCode is the value we requested form keyboard
                long eventTime = Java.Lang.JavaSystem.CurrentTimeMillis();
                // primaryCode from the keyboard XML is used directly as an Android keycode. Only a
                // key-down event is built, with no meta state, repeat count or device id.
                var uiEvent = new KeyEvent(eventTime, eventTime, KeyEventActions.Down, primaryCode, 0, 0, 0, 0, KeyEventFlags.SoftKeyboard | KeyEventFlags.KeepTouchMode);

                var inputMethodManager = context.GetSystemService(Context.InputMethodService) as Android.Views.InputMethods.InputMethodManager;
                inputMethodManager.HideSoftInputFromWindow(Control.WindowToken, 0);//hide soft input
                Control.InputType = inputTypeToUse;// re-disable soft input
                // Enter hides the keyboard and clears focus, so the HasFocus check below is false
                // and Enter is never sent to the EditText.
                if (uiEvent.KeyCode == Keycode.Enter && Control.HasFocus)
                { //user clicked Done we want to hide keyboard
                    HideKeyboardView();
                    ClearFocus();//Clear focus also
                }
                if (Control.HasFocus)
                {
                    // The renderer passes the event down its view hierarchy to the focused
                    // EditText. That raises EditText_TextChanged while keyPressed is still true.
                    DispatchKeyEvent(uiEvent);//dispatch key event
                }
                keyPressed = false;
            }
            catch (Exception ex)
            {
                ex.WriteExceptionToConsole();
            }
        }
        /// <summary>
        /// KeyboardView.IOnKeyboardActionListener requires the remaining callbacks, and they do
        /// nothing here. All input comes through OnKey.
        /// </summary>
        public void OnPress([GeneratedEnum] Keycode primaryCode)
        {
        }
        public void OnRelease([GeneratedEnum] Keycode primaryCode)
        {
        }
        public void OnText(Java.Lang.ICharSequence text)
        {
        }
        public void SwipeDown()
        {
        }
        public void SwipeLeft()
        {
        }
        public void SwipeRight()
        {
        }
        public void SwipeUp()
        {
        }
        /// <summary>
        /// Listener set on the shared KeyboardView when this entry loses focus, so keys pressed
        /// there no longer reach this renderer's OnKey.
        /// </summary>
        class NullListener : Java.Lang.Object, KeyboardView.IOnKeyboardActionListener
        {
            public void OnKey([GeneratedEnum] Keycode primaryCode, [GeneratedEnum] Keycode[] keyCodes)
            {
            }
            public void OnPress([GeneratedEnum] Keycode primaryCode)
            {
            }
            public void OnRelease([GeneratedEnum] Keycode primaryCode)
            {
            }
            public void OnText(Java.Lang.ICharSequence text)
            {
            }
            public void SwipeDown()
            {
            }
            public void SwipeLeft()
            {
            }
            public void SwipeRight()
            {
            }
            public void SwipeUp()
            {
            }
        }
    }
}
