/*
 * Stand-in for the Xamarin.RangeSlider two-thumb slider (not served). It keeps a lower and an
 * upper value within MinimumValue..MaximumValue, rounded to StepValue, and reports each change;
 * drawing and dragging the thumbs is the platform renderer's part and is not rebuilt.
 */
using System;
using Xamarin.Forms;

namespace Xamarin.RangeSlider.Forms
{
    public class RangeSlider : View
    {
        public static readonly BindableProperty MinimumValueProperty =
            BindableProperty.Create(nameof(MinimumValue), typeof(float), typeof(RangeSlider), 0f);

        public static readonly BindableProperty MaximumValueProperty =
            BindableProperty.Create(nameof(MaximumValue), typeof(float), typeof(RangeSlider), 100f,
                propertyChanged: (bindable, oldValue, newValue) => ((RangeSlider)bindable).Clamp());

        public static readonly BindableProperty LowerValueProperty =
            BindableProperty.Create(nameof(LowerValue), typeof(float), typeof(RangeSlider), 0f, BindingMode.TwoWay,
                coerceValue: (bindable, value) => ((RangeSlider)bindable).Coerce((float)value),
                propertyChanged: (bindable, oldValue, newValue) => ((RangeSlider)bindable).LowerValueChanged?.Invoke(bindable, EventArgs.Empty));

        public static readonly BindableProperty UpperValueProperty =
            BindableProperty.Create(nameof(UpperValue), typeof(float), typeof(RangeSlider), 100f, BindingMode.TwoWay,
                coerceValue: (bindable, value) => ((RangeSlider)bindable).Coerce((float)value),
                propertyChanged: (bindable, oldValue, newValue) => ((RangeSlider)bindable).UpperValueChanged?.Invoke(bindable, EventArgs.Empty));

        public static readonly BindableProperty StepValueProperty =
            BindableProperty.Create(nameof(StepValue), typeof(float), typeof(RangeSlider), 0f);

        public static readonly BindableProperty StepValueContinuouslyProperty =
            BindableProperty.Create(nameof(StepValueContinuously), typeof(bool), typeof(RangeSlider), false);

        public static readonly BindableProperty MaterialUIProperty =
            BindableProperty.Create(nameof(MaterialUI), typeof(bool), typeof(RangeSlider), false);

        public static readonly BindableProperty ActiveColorProperty =
            BindableProperty.Create(nameof(ActiveColor), typeof(Color), typeof(RangeSlider), Color.Default);

        public event EventHandler LowerValueChanged;
        public event EventHandler UpperValueChanged;

        public float MinimumValue
        {
            get => (float)GetValue(MinimumValueProperty);
            set => SetValue(MinimumValueProperty, value);
        }

        public float MaximumValue
        {
            get => (float)GetValue(MaximumValueProperty);
            set => SetValue(MaximumValueProperty, value);
        }

        public float LowerValue
        {
            get => (float)GetValue(LowerValueProperty);
            set => SetValue(LowerValueProperty, value);
        }

        public float UpperValue
        {
            get => (float)GetValue(UpperValueProperty);
            set => SetValue(UpperValueProperty, value);
        }

        public float StepValue
        {
            get => (float)GetValue(StepValueProperty);
            set => SetValue(StepValueProperty, value);
        }

        public bool StepValueContinuously
        {
            get => (bool)GetValue(StepValueContinuouslyProperty);
            set => SetValue(StepValueContinuouslyProperty, value);
        }

        public bool MaterialUI
        {
            get => (bool)GetValue(MaterialUIProperty);
            set => SetValue(MaterialUIProperty, value);
        }

        public Color ActiveColor
        {
            get => (Color)GetValue(ActiveColorProperty);
            set => SetValue(ActiveColorProperty, value);
        }

        private float Coerce(float value)
        {
            if (StepValue > 0)
            {
                value = (float)Math.Round(value / StepValue) * StepValue;
            }
            return Math.Max(MinimumValue, Math.Min(MaximumValue, value));
        }

        private void Clamp()
        {
            LowerValue = Coerce(LowerValue);
            UpperValue = Coerce(UpperValue);
        }
    }
}
