/*
 * A ContentPage base that sends Tag to GoogleAnalyticsHelper.SendView when Opened is called; Tag
 * is null unless a subclass overrides it.
 */
using Xamarin.Forms;
using SelriVio.Core;

namespace SelriVio.Client.IHelpers.GoogleAnalHelper
{
    public class TrackedPage : ContentPage, ITrackedPage, ITracked
    {
        public TrackedPage() { }

        public virtual string Tag
        {
            get
            {
                return null;
            }
        }

        public virtual void Opened(string additionalInfo = null)
        {
            GoogleAnalyticsHelper.SendView(Tag);
        }
    }
}
