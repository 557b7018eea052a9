/*
 * An Image that exposes Press and LongPress events; OnPress and OnLongPress raise them with the
 * image itself as the source, and do nothing when there are no subscribers.
 */
using Xamarin.Forms;
namespace SelriVio.Client.ExtendedControlsV2
{
    public class LongPressImage : Image
    {
        public event PressEventHandler LongPress;

        public delegate void PressEventHandler(LongPressImage source);

        public void OnLongPress()
        {
            LongPress?.Invoke(this);
        }

        public event PressEventHandler Press;

        public void OnPress()
        {
            Press?.Invoke(this);
        }
    }
}
