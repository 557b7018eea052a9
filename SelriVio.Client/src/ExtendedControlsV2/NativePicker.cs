/*
 * A ContentView holding a DateTime Value. Both notifier methods store the date first, then raise
 * ValueChanged with no arguments or NativeValueChanged with the new value, so handlers see the
 * updated Value.
 */
using System;
using Xamarin.Forms;
namespace SelriVio.Client.ExtendedControlsV2
{
    public class NativePicker : ContentView
    {
        public DateTime Value { get; set; }

        public event Action ValueChanged;

        public event Action<DateTime> NativeValueChanged;

        public void OnValueChanged(DateTime date)
        {
            Value = date;
            ValueChanged?.Invoke();
        }

        public void OnNativeValueChanged(DateTime date)
        {
            this.Value = date;
            NativeValueChanged?.Invoke(Value);
        }
    }
}
