/*
 * A Button that takes a named style from the application resources when created and writes a
 * console message each time it is released.
 */
using System;
using Xamarin.Forms;

namespace DrateMex.Controls
{
    public class GradientButton : Button
    {
        public GradientButton()
        {
            this.Style = (Style)Application.Current.Resources["zennetraButtonStyle"];
            this.Released += ZennetraButton_Released;
        }

        void ZennetraButton_Released(object sender, EventArgs e)
        {
            Console.Write("btn released");
        }
    }
}
