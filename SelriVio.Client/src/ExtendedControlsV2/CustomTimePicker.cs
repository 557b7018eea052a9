/*
 * A TimePicker whose OnDateChanged raises DateChanged with the given DateTime when anyone
 * subscribes.
 */
using System;
using Xamarin.Forms;
namespace SelriVio.Client.ExtendedControlsV2
{
    public class CustomTimePicker : TimePicker
    {
        public event Action<DateTime> DateChanged;

        public void OnDateChanged(DateTime newDate)
        {
            DateChanged?.Invoke(newDate);
        }
    }
}
