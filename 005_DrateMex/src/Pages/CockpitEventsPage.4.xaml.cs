#pragma warning disable 1591

using Xamarin.Forms;

namespace DrateMex.Pages {
    
    
    /// <summary>
    /// CockpitEventsPage
    /// </summary>
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages\\InlineAdapter\\CockpitEventsPage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class CockpitEventsPage : global::Xamarin.Forms.ContentView {
        
        private sealed class EventItemTemplate {
            
            private readonly Element owner;
            
            internal EventItemTemplate(Element owner) {
                this.owner = owner;
            }
            
            internal object LoadDataTemplate() {
                var root = new StackLayout {
                    Spacing = 0d,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                
                var grid = new Grid {
                    VerticalOptions = LayoutOptions.Fill,
                    RowSpacing = 0d,
                    ColumnSpacing = 0d
                };
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                
                var stateIcon = new Image {
                    HeightRequest = 24d,
                    WidthRequest = 24d,
                    Margin = new Thickness(16d, 0d, 10d, 20d),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = (LayoutOptions)new OnIdiom<LayoutOptions> {
                        Phone = LayoutOptions.CenterAndExpand,
                        Tablet = LayoutOptions.StartAndExpand
                    }
                };
                stateIcon.SetBinding(Image.SourceProperty, new Binding("EventState", converter: FindResource("EventStateToIconConverter") as IValueConverter));
                grid.Children.Add(stateIcon);
                
                var stateLabel = new Label {
                    Margin = new Thickness(0d, 0d, 10d, 20d),
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Center
                };
                stateLabel.SetBinding(Label.TextProperty, new Binding("EventState", converter: FindResource("EventStateConverter") as IValueConverter));
                stateLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
                Grid.SetColumn(stateLabel, 1);
                grid.Children.Add(stateLabel);
                
                var textStack = new StackLayout {
                    Spacing = 0d,
                    Margin = new Thickness(0d, 0d, 10d, 0d),
                    VerticalOptions = LayoutOptions.Fill
                };
                Grid.SetColumn(textStack, 2);
                
                var nameLabel = new Label {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                nameLabel.SetBinding(Label.TextProperty, "EventName");
                nameLabel.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
                textStack.Children.Add(nameLabel);
                
                var descriptionLabel = new Label {
                    Margin = new Thickness(0d, 0d, 0d, 20d),
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                descriptionLabel.SetBinding(Label.TextProperty, "EventDescription");
                descriptionLabel.SetDynamicResource(Label.TextColorProperty, "TextColorWhiteOpa70");
                Grid.SetColumn(descriptionLabel, 2);
                textStack.Children.Add(descriptionLabel);
                
                grid.Children.Add(textStack);
                
                var codeLabel = new Label {
                    Margin = new Thickness(0d, 0d, 10d, 20d),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = (TextAlignment)new OnIdiom<TextAlignment> {
                        Phone = TextAlignment.Start,
                        Tablet = TextAlignment.Center
                    }
                };
                codeLabel.SetBinding(Label.TextProperty, new Binding("EventCode", converter: FindResource("EventCodeConverter") as IValueConverter));
                codeLabel.SetDynamicResource(Label.TextColorProperty, "DefaultTextColor");
                Grid.SetColumn(codeLabel, 3);
                grid.Children.Add(codeLabel);
                
                root.Children.Add(grid);
                
                var separator = new BoxView {
                    HeightRequest = 2d
                };
                Grid.SetColumnSpan(separator, 4);
                Grid.SetRow(separator, 1);
                separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "GraySepratorLine");
                root.Children.Add(separator);
                
                return root;
            }
            
            private object FindResource(string key) {
                for (var element = owner; element != null; element = element.Parent) {
                    if (element is VisualElement visual && visual.Resources != null && visual.Resources.TryGetValue(key, out var value)) {
                        return value;
                    }
                }
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out var appValue)) {
                    return appValue;
                }
                return null;
            }
        }
    }
}

#pragma warning restore 1591
