/*
 * Builds in code the row template for the process value list: each row is a three-column grid with
 * a description, a value or error text and a unit, plus a separator line below. Labels bind to
 * properties of the row item, while the error text comes from the list view's binding context.
 * FindStaticResource supplies the converter, looking in the page resources first and then in the
 * application resources.
 */
using FreshMvvm;
using DrateMex.Models;
using DrateMex.PageModels;
using DrateMex.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    /// <summary>
    /// Page to display cockpit page.
    /// </summary>
    public partial class CockpitProcessValuePage : ContentView
    {
        /// <summary>
        /// Creates the item template of the process value list.
        /// </summary>
        private DataTemplate LoadDataTemplate()
        {
            // The factory lambda runs for every cell the list creates, so each row gets its own
            // grid and labels rather than sharing controls.
            return new DataTemplate(() =>
            {
                // Star widths split the row 40/30/30, so a 300-unit-wide row gives columns of 120,
                // 90 and 90. The first Auto row holds the content and the second holds the
                // separator.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("40*") },
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30*") },
                        new ColumnDefinition { Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("30*") },
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                        new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("Auto") },
                    },
                };
                // The path "." binds the grid's context to the cell's item itself.
                grid.SetBinding(BindableObject.BindingContextProperty, ".");

                var descLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                };
                Grid.SetColumn(descLabel, 0);
                Grid.SetRow(descLabel, 0);
                // A dynamic resource is used so that replacing the style in a resource dictionary
                // restyles rows that already exist.
                descLabel.SetDynamicResource(VisualElement.StyleProperty, "OneRowListTitleLabel");
                descLabel.SetBinding(Label.TextProperty, "Desc");
                grid.Children.Add(descLabel);

                var valueLayout = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                };
                Grid.SetColumn(valueLayout, 1);
                Grid.SetRow(valueLayout, 0);

                var valueLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                };
                valueLabel.SetDynamicResource(VisualElement.StyleProperty, "OneRowListTitleLabel");
                valueLabel.SetBinding(Label.TextProperty, "Value");
                // The value label and the error label share one column and are switched by IsValid
                // in opposite directions, so each row shows only one of them.
                valueLabel.SetBinding(VisualElement.IsVisibleProperty, "IsValid");
                valueLayout.Children.Add(valueLabel);

                var errorLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    TextColor = Color.Red,
                };
                errorLabel.SetDynamicResource(VisualElement.StyleProperty, "OneRowListTitleLabel");
                // The text comes from the list view's context, not from the row item, so every
                // invalid row shows the same error text.
                errorLabel.SetBinding(Label.TextProperty, new Binding("BindingContext.ProcessValueErrorText", source: pvListView));
                // The converter is looked up each time a cell is built. A missing key, or a
                // resource that is not an IValueConverter, fails here.
                errorLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsValid") { Converter = (IValueConverter)FindStaticResource("InvertedBoolConverter") });
                valueLayout.Children.Add(errorLabel);

                grid.Children.Add(valueLayout);

                var unitLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                };
                Grid.SetColumn(unitLabel, 2);
                Grid.SetRow(unitLabel, 0);
                unitLabel.SetDynamicResource(VisualElement.StyleProperty, "OneRowListTitleLabel");
                unitLabel.SetBinding(Label.TextProperty, "Unit");
                grid.Children.Add(unitLabel);

                var separator = new BoxView();
                Grid.SetRow(separator, 1);
                // Spanning all three columns makes the separator run the full row width. It stays
                // hidden until IsProcessValueReceived becomes true.
                Grid.SetColumnSpan(separator, 3);
                separator.SetDynamicResource(VisualElement.StyleProperty, "zennetraSeparator");
                separator.SetBinding(VisualElement.IsVisibleProperty, "IsProcessValueReceived");
                grid.Children.Add(separator);

                return new Controls.CustomListViewCell
                {
                    View = grid,
                };
            });
        }

        /// <summary>
        /// Looks up a resource in the page resources first, then in the application resources.
        /// </summary>
        private object FindStaticResource(string key)
        {
            // A page resource with the same key wins over the application-level one.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }

            // If the key is in neither dictionary, the ResourceDictionary indexer throws a
            // KeyNotFoundException instead of returning null.
            return Application.Current.Resources[key];
        }
    }
}
