/*
 * XAML and code name an image embedded in the app by its resource name:
 * {extn:ImageResource Source=DrateMex.Resources.Icons.DarkTheme.arrow.png}. The image is read from
 * the app's assembly.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Extensions
{
    [ContentProperty(nameof(Source))]
    public class ImageResourceExtension : IMarkupExtension
    {
        public string Source { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Source == null)
            {
                return null;
            }
            return ImageSource.FromResource(Source, typeof(ImageResourceExtension).Assembly);
        }
    }
}
