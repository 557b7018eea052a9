/*
 * Shows Rg.Plugins.Popup pages. A configuration pairs a popup page with an animation choice.
 * PushAsync hands that page, cast to the caller's type, to a setup action and then pushes it on
 * PopupNavigation. MessagePopUpPage is one such page: a white box with a bold title above a
 * message, both filled by SetMessage.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace SelriVio.Client.Helpers
{
    public class PopUpAnimation
    {
    }

    public class PopupNavigationConfiguration
    {
        public enum AnimationNames
        {
            Custom
        }

        public PopupNavigationConfiguration(PopupPage page, AnimationNames animation)
        {
            Page = page;
            Animation = animation;
        }

        public PopupPage Page { get; }
        public AnimationNames Animation { get; }
        public PopUpAnimation CustomAnimation { get; set; }
    }

    public static class NavigationHelper
    {
        /// <summary>
        /// Lets the caller fill the popup, then shows it.
        /// </summary>
        public static Task PushAsync<T>(PopupNavigationConfiguration configuration, Action<T> prepare) where T : PopupPage
        {
            // The cast throws InvalidCastException when Page is not a T; setup runs first, so the
            // popup already holds its content when it appears.
            prepare((T)configuration.Page);
            return PopupNavigation.PushAsync(configuration.Page);
        }
    }

    /// <summary>
    /// A popup with a title and a message.
    /// </summary>
    public class MessagePopUpPage : PopupPage
    {
        readonly Label title = new Label { FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
        readonly Label message = new Label { HorizontalOptions = LayoutOptions.Center };

        public MessagePopUpPage(bool animated)
        {
            Content = new StackLayout { BackgroundColor = Color.White, Padding = 20, VerticalOptions = LayoutOptions.Center, Children = { title, message } };
        }

        /// <summary>
        /// The labels exist from construction, so this works before or after the page is pushed.
        /// </summary>
        public void SetMessage(string titleText, string messageText)
        {
            title.Text = titleText;
            message.Text = messageText;
        }
    }
}
