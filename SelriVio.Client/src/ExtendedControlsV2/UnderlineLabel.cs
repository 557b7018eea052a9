/*
 * Adds a bindable UnderlineString text property to a standard Label.
 */
using Xamarin.Forms;

namespace SelriVio.Client.ExtendedControlsV2
{
	public class UnderlineLabel : Label
	{
		/// <summary>
		/// The empty-string default means reads return an empty string, not null, until a value is
		/// set or bound.
		/// </summary>
		public static readonly BindableProperty UnderlineStringProperty = BindableProperty.Create("UnderlineString", typeof(string), typeof(UnderlineLabel),defaultValue: string.Empty,defaultBindingMode: BindingMode.OneWay);
		public string UnderlineString
		{
			get { return (string)GetValue(UnderlineStringProperty); }
			set { SetValue(UnderlineStringProperty, value); }
		}
	}
}
