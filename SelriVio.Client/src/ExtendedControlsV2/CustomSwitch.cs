/*
 * A Switch with a SwitchToggled event, raised by OnSwitchToggled, plus a plain IsTogg flag.
 */
using System;
using Xamarin.Forms;
namespace SelriVio.Client.ExtendedControlsV2
{
    public class CustomSwitch : Switch
    {
        public event Action SwitchToggled;

        public bool IsTogg { get; set; }

        public void OnSwitchToggled()
        {
            SwitchToggled?.Invoke();
        }
    }
}
