// Stand-in for Rg.Plugins.Popup: the XAML namespace URI that popup pages may use instead of clr-namespace.
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Pages")]
[assembly: XmlnsDefinition("http://rotorgames.com", "Rg.Plugins.Popup.Animations")]
