/*
 * Gives brief visual feedback when a View is tapped and does nothing for any other kind of sender.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SelriVio.Client.Helpers
{
    public class UIHelper
    {
        public static async Task<bool> FadeOnButtonTapped(object sender, EventArgs args)
        {
            var view = sender as View;
            if (view == null)
                return false;

            // Drops opacity to 0.6 and animates it back to 1 over 250 ms; returns FadeTo's result,
            // or false for a sender that is not a View.
            view.Opacity = 0.6;
            return await view.FadeTo(1, 250);
        }

        public static async Task GrayOnButtonTapped(object sender, EventArgs args)
        {
            var view = sender as View;
            if (view == null)
                return;

            // Flashes a light gray background for 100 ms, then restores the color read before the
            // flash.
            var previousBackground = view.BackgroundColor;
            view.BackgroundColor = Color.FromHex("#C6C6C6");
            await Task.Delay(100);
            view.BackgroundColor = previousBackground;
        }
    }
}
