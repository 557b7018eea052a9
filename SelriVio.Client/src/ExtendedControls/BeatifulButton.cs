/*
 * Defines a Xamarin.Forms button base carrying a nullable bindable IsPressed flag, plus two
 * subclasses whose empty constructors add nothing beyond it.
 */
using Xamarin.Forms;

namespace SelriVio.Client.ExtendedControls
{
	public class BeatifulButton : Button
	{
		/// <summary>
		/// The null default gives a third state apart from true and false, and OneWay binding
		/// pushes source changes into the control.
		/// </summary>
		public static readonly BindableProperty IsPressedProperty = BindableProperty.Create("IsPressed", typeof(bool?), typeof(BeatifulButton), defaultValue: null , defaultBindingMode: BindingMode.OneWay);
		public bool? IsPressed
		{
			get { return (bool?)GetValue(IsPressedProperty); }
			set { SetValue(IsPressedProperty, value); }
		}
		
	}

	public class BeautifulOrangeButton : BeatifulButton
	{
		public BeautifulOrangeButton()
		{
		}
	}

	public class BeautifulRedButton :BeatifulButton
	{
		public BeautifulRedButton()
		{
		}
	}

}
