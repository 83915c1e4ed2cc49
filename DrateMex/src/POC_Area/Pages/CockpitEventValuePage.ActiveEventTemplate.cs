/*
 * Builds, in code, the view for one event row. It is a four-column grid with a state icon, a state
 * label, the event name above its description, and an event code, followed by a thin separator
 * line. Every text and the icon are bound by property path to the row's binding context, using
 * three converters taken from this view's Resources. Colors are set as dynamic resources, so they
 * follow later changes to those resource keys. The grid and the line are returned stacked
 * vertically.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.POC_Area.Pages
{
    public partial class CockpitEventValuePage : ContentView
    {
        /// <summary>
        /// Indexes Resources for the converter keys EventStateToIconConverter, EventStateConverter
        /// and EventCodeConverter, so those entries must exist and be IValueConverter instances
        /// before this is called.
        /// </summary>
        private View LoadDataTemplate()
        {
            // Spacing 0 puts the separator directly under the grid, with no gap.
            StackLayout projectorBodyStack = new StackLayout() { Spacing = 0, VerticalOptions=LayoutOptions.FillAndExpand };

            Grid grid = new Grid
            {
                VerticalOptions = LayoutOptions.Fill,
                RowSpacing = 0,
                ColumnSpacing = 0
            };

            // Star widths 1:1:3:1 split the grid's width into sixths, with zero column spacing. At
            // 600 units wide the columns are 100, 100, 300 and 100.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // The single Auto row takes the height of its tallest child.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });

            //Icon
            Image image = new Image();
            // The converter maps the bound EventState value to an image source, so the icon
            // changes when the state changes.
            image.SetBinding(Image.SourceProperty, new Binding { Converter = (IValueConverter)Resources["EventStateToIconConverter"], 
                                                                     Path = "EventState"});
            image.HeightRequest = 24;
            image.WidthRequest = 24;
            image.Margin = new Thickness(16, 0, 10, 20);
            image.VerticalOptions = LayoutOptions.CenterAndExpand;
            image.HorizontalOptions = LayoutOptions.CenterAndExpand;
            // No column is set here, so the icon stays in column 0, the default.
            grid.Children.Add(image);

            //State
            Label label = new Label();
            // Binds the same EventState path as the icon, but through a different converter that
            // turns it into display text.
            label.SetBinding(Label.TextProperty, new Binding
            {
                Converter = (IValueConverter)Resources["EventStateConverter"],
                Path = "EventState"
            });
            label.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            Grid.SetColumn(label, 1);
            label.Margin = new Thickness(0, 0, 10, 20);
            label.HorizontalOptions = LayoutOptions.CenterAndExpand;
            label.VerticalOptions = LayoutOptions.Center;
            label.HorizontalTextAlignment = TextAlignment.Center;
            grid.Children.Add(label);
            // Holding the title and description in this inner stack lets both sit in the wide
            // column 2, one above the other.
            StackLayout titileLable = new StackLayout() { Spacing = 0, Margin=new Thickness(0,0,10,0), VerticalOptions=LayoutOptions.Fill };
            Grid.SetColumn(titileLable, 2);

            //Title
            Label title = new Label();
            // A plain path binding with no converter shows EventName as it is.
            title.SetBinding(Label.TextProperty, "EventName");
            title.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
            title.HorizontalOptions = LayoutOptions.StartAndExpand;
            title.VerticalOptions = LayoutOptions.Fill;
            title.HorizontalTextAlignment = TextAlignment.Start;
            titileLable.Children.Add(title);

            //Description
            Label description = new Label();
            description.SetBinding(Label.TextProperty, "EventDescription");
            description.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
            Grid.SetColumn(description, 2);
            description.Margin = new Thickness(0, 0, 0, 20);
            description.VerticalOptions = LayoutOptions.FillAndExpand;
            description.HorizontalOptions = LayoutOptions.StartAndExpand;
            description.HorizontalTextAlignment = TextAlignment.Start;
            titileLable.Children.Add(description);

            // Added to the grid only after both labels are inside, so column 2 gets the whole
            // stack.
            grid.Children.Add(titileLable);

            //code
            Label codeLabel = new Label();
            // EventCode passes through its own converter before display.
            codeLabel.SetBinding(Label.TextProperty, new Binding
            {
                Converter = (IValueConverter)Resources["EventCodeConverter"],
                Path = "EventCode"
            });
            codeLabel.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
            codeLabel.Margin = new Thickness(0, 0, 10, 20);
            Grid.SetColumn(codeLabel, 3);
            codeLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            codeLabel.HorizontalTextAlignment = TextAlignment.Start;
            grid.Children.Add(codeLabel);
            // The grid must be added before the separator, because stack order decides that the
            // line appears below it.
            projectorBodyStack.Children.Add(grid);

            //Graysepratorline
            BoxView grayLine = new BoxView();
            Grid.SetColumnSpan(grayLine, 4);
            Grid.SetRow(grayLine, 1);
            grayLine.SetDynamicResource(BoxView.BackgroundColorProperty, "GraySepratorLine");
            // A request of 2 units keeps the separator thin across the full stack width.
            grayLine.HeightRequest = 2;            
            projectorBodyStack.Children.Add(grayLine);
            return projectorBodyStack;
        }
    }
}
