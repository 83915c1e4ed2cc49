/*
 * XAML and code look up a text of the app's resources by key: {extn:Translate CurrentCulture=Key}.
 * The key property carries the name its callers give it; the text comes in the culture the app
 * set for pvrResource (the UI culture until then). A key with no text gives the key back.
 */
using System;
using DrateMex.Resources.Localization.cmnLocalization;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Extensions
{
    [ContentProperty(nameof(CurrentCulture))]
    public class TranslateExtension : IMarkupExtension
    {
        public string CurrentCulture { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(CurrentCulture))
            {
                return string.Empty;
            }
            return pvrResource.ResourceManager.GetString(CurrentCulture, pvrResource.Culture) ?? CurrentCulture;
        }
    }
}
