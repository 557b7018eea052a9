/*
 * A NotHittedLabel that carries a MapPage.LocationHint value in its Hint property.
 */
using SelriVio.Client.ClientSideV2;
namespace SelriVio.Client.ExtendedControlsV2
{
    public class HintLabel : NotHittedLabel
    {
        public MapPage.LocationHint Hint { get; set; }
    }
}
