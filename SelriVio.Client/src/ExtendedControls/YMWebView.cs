/*
 * Web view that keeps a URL and its parameters, both fixed at construction, and passes an auth
 * response string to a callback.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SelriVio.Client.ExtendedControls
{
    public class YMWebView : WebView
    {
        public YMWebView(string url, Dictionary<string, string> urlParams)
        {
            Url = url;
            UrlParams = urlParams;
        }

        public String Url { get; private set; }
        public Dictionary<String, String> UrlParams { get; private set; }

        /// <summary>
        /// May be left null; OnYMAuthResponse then does nothing.
        /// </summary>
        public Action<String> YMAuthResponse;

        //this is called when we are done with auth
        public void OnYMAuthResponse(string res)
        {
            YMAuthResponse?.Invoke(res);
        }

    }
}
