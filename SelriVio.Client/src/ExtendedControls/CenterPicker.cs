using SelriVio.Client.ExtendedControlsV2;

namespace SelriVio.Client.ExtendedControls
{
    /// <summary>
    /// A padded picker whose text the platform renderer centres.
    /// </summary>
    public class CenterPicker : BasePicker
    {
    }
}
