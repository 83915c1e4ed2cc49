/*
 * A Button that takes its look from the application's zennetraButtonStyle resource when it is
 * created, and logs a message on release.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;


namespace UIComponent.Shared
{
    public class zennetraGradientButton : Button
    {
        public zennetraGradientButton()
        {
            SetButtonStyle();
            Released += ZennetraButton_Released;
        }

        private void SetButtonStyle()
        {
            var style = GetButtonResourceStyle();
            if (style != null)
            {
                this.Style = style;
            }
        }

        private void ZennetraButton_Released(object sender, System.EventArgs e)
        {
            System.Console.Write("btn released");
        }

        /// <summary>
        /// The resource indexer throws KeyNotFoundException for a missing key. That is caught and
        /// null is returned, so the constructor keeps the default style.
        /// </summary>
        private Style GetButtonResourceStyle()
        {
            try
            {
                return (Style)Application.Current.Resources["zennetraButtonStyle"];
            }
            catch (KeyNotFoundException ex)
            {
                Console.Write(ex.Message);
                return null;
            }
        }
    }
}
