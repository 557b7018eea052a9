/*
 * An abstract ContentView counterpart of TrackedPage: Opened sends Tag to
 * Core.GoogleAnalyticsHelper.SendView, and Tag is null unless a subclass overrides it.
 */
using Xamarin.Forms;

namespace SelriVio.Client.IHelpers.GoogleAnalHelper
{
    public abstract class TrackedView : ContentView, ITrackedView, ITracked
    {
        public virtual string Tag
        {
            get
            {
                return null;
            }
        }

        public virtual void Opened(string additionalInfo = null)
        {
            Core.GoogleAnalyticsHelper.SendView(Tag);
        }
    }
}
