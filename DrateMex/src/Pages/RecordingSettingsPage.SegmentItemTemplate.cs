/*
 * Builds the list-row template for segments: each row shows the item's Name on the left and a
 * radio image on the right, driven by the item's IsSelected flag through the page's ImageConverter
 * resource.
 */
using Xamarin.Forms;

using DrateMex.Controls;
using DrateMex.Controls.RightSideMasterDetailPage;

namespace DrateMex.Pages
{
    public partial class RecordingSettingsPage : MenuContainerPage, IRightSideMasterDetailPage
    {
        private DataTemplate CreateSegmentItemTemplate()
        {
            // The factory runs once for each cell the list creates, so every row gets its own
            // controls.
            return new DataTemplate(() =>
            {
                var layout = new StackLayout {Orientation = StackOrientation.Horizontal };

                var name = new Label();
                name.SetBinding(Label.TextProperty, new Binding("Name"));
                name.SetDynamicResource(VisualElement.StyleProperty, "OneRowListTitleLabel");
                // Expanding takes the spare width, which pushes the radio image to the right edge.
                name.HorizontalOptions = LayoutOptions.StartAndExpand;

                var radioImage = new Image();
                radioImage.SetBinding(Image.SourceProperty, new Binding("IsSelected", converter: (IValueConverter)Resources["ImageConverter"]));
                radioImage.SetDynamicResource(VisualElement.StyleProperty, "RadioImage");
                radioImage.HorizontalOptions = LayoutOptions.End;

                layout.Children.Add(name);
                layout.Children.Add(radioImage);

                return new CustomListViewCell { View = layout };
            });
        }
    }
}
