/*
 * The same resource text lookup as TranslateExtension, for callers that name the key Text.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DrateMex.Extensions
{
    [ContentProperty(nameof(Text))]
    public class pvrTranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return new TranslateExtension { CurrentCulture = Text }.ProvideValue(serviceProvider);
        }
    }
}
