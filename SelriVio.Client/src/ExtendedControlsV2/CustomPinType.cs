/*
 * Enumerates custom map pin kinds, numbered 0 through 2 in order.
 */
using Xamarin.Forms.Maps;

namespace SelriVio.Client.ExtendedControlsV2
{
    public enum CustomPinType
    {
        Current,
        Home,
        Booster
    }
}
