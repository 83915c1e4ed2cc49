/*
 * Builds, in code, the row template for a process value list: a grid with three columns for the
 * description, the value or an error text, and the unit, each bound to the row's item. The nested
 * loader gets one row's content by calling the template factory and instantiating it.
 * FindConverter looks up a value converter by key, first in this view's resources and then in the
 * application's. The row template uses that converter to show the error text in place of the
 * value.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages.GenericProcessValue
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GenericCockpitProcessValuePage : ContentView
    {
        private ContentView MainPage;
        private StackLayout pvListView;

        public GenericCockpitProcessValuePage()
        {
            InitializeComponent();
        }

        // Loads one row of the process value list (ProcessValueModel: Desc, Value, Unit, IsValid).
        private sealed class ProcessValueItemTemplateLoader
        {
            internal GenericCockpitProcessValuePage root;
            internal object[] parentValues;

            /// <summary>
            /// Creates a new DataTemplate on every call and instantiates it at once, so each call
            /// returns a separate grid.
            /// </summary>
            internal object LoadDataTemplate() => root.CreateProcessValueTemplate().CreateContent();
        }

        private DataTemplate CreateProcessValueTemplate()
        {
            // The factory lambda runs each time content is created from this template, so no view
            // instances are shared between rows.
            return new DataTemplate(() =>
            {
                var grid = new Grid();
                // Binding "." makes the grid's BindingContext the item itself, and the child
                // bindings such as "Desc" and "Value" resolve against it.
                grid.SetBinding(BindableObject.BindingContextProperty, new Binding("."));
                // Star widths split the row 2:2:1. For example, 500 units of width give 200, 200
                // and 100.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var descLabel = new Label
                {
                    Margin = new Thickness(16, 15, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(descLabel, 0);
                Grid.SetRow(descLabel, 0);
                // A dynamic resource, unlike a plain lookup, re-applies the color if the resource
                // entry changes at runtime.
                descLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
                descLabel.SetBinding(Label.TextProperty, new Binding("Desc", BindingMode.TwoWay));
                grid.Children.Add(descLabel);

                var valueLayout = new StackLayout
                {
                    Spacing = 0,
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(valueLayout, 1);
                Grid.SetRow(valueLayout, 0);

                var valueLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 15, 0, 0)
                };
                valueLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
                valueLabel.SetBinding(Label.TextProperty, new Binding("Value", BindingMode.TwoWay));
                // The value label and the error label are toggled by IsValid in opposite
                // directions. A valid item shows its value; an invalid one shows the error text in
                // the same slot.
                valueLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsValid"));
                valueLayout.Children.Add(valueLabel);

                var errorLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Red
                };
                // The error text is read from the BindingContext of pvListView rather than from
                // the row item, so every invalid row shows the same text.
                errorLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.ProcessValueErrorText", source: pvListView));
                // FindConverter runs each time a row is built. If the key is in neither
                // dictionary, the binding is created with a null converter.
                errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsValid", converter: FindConverter("InvertedBoolConverter")));
                valueLayout.Children.Add(errorLabel);

                grid.Children.Add(valueLayout);

                var unitLabel = new Label
                {
                    Margin = new Thickness(10, 15, 0, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center
                };
                // Column 2 is the narrow one-star column.
                Grid.SetColumn(unitLabel, 2);
                Grid.SetRow(unitLabel, 0);
                unitLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
                unitLabel.SetBinding(Label.TextProperty, new Binding("Unit", BindingMode.TwoWay));
                grid.Children.Add(unitLabel);

                return grid;
            });
        }

        private IValueConverter FindConverter(string key)
        {
            // A key found here takes precedence over the application's. If the found value is not
            // an IValueConverter, "as" yields null and the application resources are not
            // consulted.
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value as IValueConverter;
            if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                return value as IValueConverter;
            // Reached when neither dictionary has the key, or when there is no current
            // application.
            return null;
        }
    }
}
