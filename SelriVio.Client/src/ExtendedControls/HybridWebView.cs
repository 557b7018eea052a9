/*
 * A WebView that receives text messages from its page content through InvokeAction and turns them
 * into state: a loaded flag, an address and a coordinate pair. Setting the address, or setting the
 * loaded flag to true, calls back into ParentPage, so ParentPage must be assigned for these
 * notifications and for error messages to reach it. Clear resets the address, the coordinates and
 * Source. The remaining properties are stored only for other code to use.
 */
using SelriVio.Core;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace SelriVio.Client.ExtendedControls
{
    public class HybridWebView : WebView
    {
        public IWebViewParentPage ParentPage;

        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(HybridWebView),
            defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Messages take the form Action?payload. When ParentPage is null or the input is empty,
        /// nothing changes.
        /// </summary>
        public async void InvokeAction(string data)
        {
            if(ParentPage == null)
                return;

            if(string.IsNullOrEmpty(data))
                return;

            // Only the text between the first and second '?' becomes the payload. Without a '?',
            // the payload is empty.
            var actionData = data.Split(new char[] { '?' });

            if(actionData.Length == 0)
                return;

            string actionData2 = string.Empty;

            if(actionData.Length > 1)
                actionData2 = actionData[1];

            switch(actionData[0])
            {
                case "MapLoaded":
                    PageLoaded = true;
                    break;
                case "AddressChanged":
                    Address = actionData2;
                    break;
                case "LocationChanged":
                    // A payload of "12.5&-3.25" gives Latitude 12.5 and Longitude -3.25. Any other
                    // number of '&' parts leaves the location unchanged, and a part that cannot be
                    // parsed is stored as 0.
                    var s = actionData2.Split('&');
                    if(s.Length == 2)
                    {
                        double d = 0;
                        Double.TryParse(s[0], NumberStyles.Number, CultureInfo.InvariantCulture, out d);
                        Location.Latitude = d;
                        Double.TryParse(s[1], NumberStyles.Number, CultureInfo.InvariantCulture, out d);
                        Location.Longitude = d;
                    }
                    break;
                case "Error":
                    ParentPage?.ShowMessage(actionData2);
                    break;
                default:
                    break;
            }
        }

        public HybridWebViewFunc Func { get; set; }

        /// <summary>
        /// This property is write-only, and the parent is notified only when it is set to true.
        /// </summary>
        public bool PageLoaded
        {
            set
            {
                _pageLoaded = value;
                if(value && ParentPage != null)
                    ParentPage.PageLoaded();
            }
        }

        public bool IsOrderCreation { get; set; }

        public string Address
        {
            get { return _address; }
            // The parent is notified on every assignment, including the null that Clear sets.
            set
            {
                _address = value;
                if(ParentPage != null)
                    ParentPage.AddressChanged();
            }
        }

        private string _address;
        /// <summary>
        /// One instance lasts for the control's lifetime, and its coordinates are changed in place.
        /// </summary>
        private readonly GeoLocation _location = new GeoLocation();

        public GeoLocation Location
        {
            get
            {
                return _location;
            }
        }

        public void Clear()
        {
            Address = null;

            Location.Latitude = 0;
            Location.Longitude = 0;

            Source = null;
        }

        private bool _pageLoaded;

        public string PaReq { get; set; }
        public string MD { get; set; }
        public string TermUrl { get; set; }
    }
}
