/*
 * Shows a help screen with three fixed topics in a list view and lets a label named demo toggle
 * between collapsed and expanded text on each tap. The tapcnt field carries state between taps,
 * and its parity picks the mode. The system back button is hidden, and CustomBackButtonPressed
 * pops the page instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using DrateMex.Classes;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Xamarin.Forms.Xaml;

namespace DrateMex.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HelpPage : ContentPage
    {
		/// <summary>
		/// Odd counts collapse the label and even counts expand it, so the first tap collapses.
		/// </summary>
		int tapcnt = 0;  
		public HelpPage()
        {
			InitializeComponent(); 
			
			NavigationPage.SetHasBackButton(this, false);    

            // Keeps iOS content inside the safe area, clear of the notch and status bar.
            this.On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);

            MainListView.ItemsSource = new List<ListViewTemplate>
            {
                new ListViewTemplate()
                {
                    Name = "Topic #1",
                    Description = " There is no IODD file downloaded. QuickLook won't work correctly without IODD. Tap on OK button to navigate to IODD Download page.",
    				OrderNumber = "> Read more ..."
                },
                new ListViewTemplate()
                {
                    Name = "Topic #2",
                    Description = "Welcome to moneo|blue app, this app enables you to monitor IO-link devices using a Bluetooth adapter.",
     				OrderNumber = "> Read more ..."
                },
                new ListViewTemplate()
                {
                    Name = "Topic #3",
                    Description = "There is no IODD file downloaded. QuickLook won't work correctly without IODD. Tap on OK button to navigate to IODD Download page.",
      				OrderNumber = "> Read more ..."
                }
            };

			
        }

		public async void CustomBackButtonPressed(object sender, EventArgs e)
		{
			await Navigation.PopAsync();
		}

		void OnTapGestureRecognizerTapped(object sender, EventArgs args)
		{
			if (Device.RuntimePlatform == Device.iOS)
			{
				tapcnt++;
				if (tapcnt % 2 == 0) //every second tap expands the text
				{
					demo.LineBreakMode = LineBreakMode.WordWrap;
					// Every line holds at least one character, so a limit equal to the text length
					// never cuts wrapped text short; a 120-character text allows 120 lines.
					demo.MaxLines = demo.Text.Length;
					return;
				}

				else
				{
					demo.LineBreakMode = LineBreakMode.TailTruncation;

					demo.MaxLines = 1;
					return;
				}
			}


			// Outside iOS only the line-break mode changes, and MaxLines is left as it was.
			if (Device.RuntimePlatform != Device.iOS)
				{
					tapcnt++;
					if (tapcnt % 2 == 0) //every second tap expands the text
					{
						demo.LineBreakMode = LineBreakMode.WordWrap;
						return;
					}

					else
					{
						demo.LineBreakMode = LineBreakMode.TailTruncation;
					}	
				}
		}
	}
}
