/*
 * A WebView with a bindable string Uri property that defaults to null. Nothing in this class loads
 * that value into the view.
 */
using Xamarin.Forms;

namespace SelriVio.Client.ExtendedControls
{
    public class PdfView : WebView
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
            propertyName: "Uri",
            returnType: typeof(string),
            declaringType: typeof(PdfView),
            defaultValue: default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
    }
}
