/*
 * Wraps a Core Order for list display. SerialNumber and IsSelected raise change notifications
 * through BaseModel's OnPropertyChanged, while the other properties are plain auto-properties that
 * OrdersListViewModel fills. TimeLeftDisplay derives its text from TimeLeft.
 */
using SelriVio.Core;

namespace SelriVio.Client.ClientSide.Pages.ClientPages.Models
{
    public class OrderView : BaseModel
    {
        public Order Order { get; set; }

        /// <summary>
        /// нумерованный список
        /// </summary>
        public int SerialNumber { get { return _SerialNumber; } set { _SerialNumber = value; OnPropertyChanged("SerialNumber"); } }

        public bool IsSelected { get { return _IsSelected; } set { 
                _IsSelected = value;
                OnPropertyChanged("IsSelected");
            } }

        public object CarImage { get; set; }

        public string CarName { get; set; }

        public string FuelName { get; set; }

        public string TimeLeft { get; set; }
        
        private int _SerialNumber { get; set; }

        private bool _IsSelected { get; set; }

        /// <summary>
        /// A null TimeLeft shows the translated calculating text; otherwise the value follows the
        /// translated time-left label. No notification is raised for this property when TimeLeft
        /// changes.
        /// </summary>
        public string TimeLeftDisplay { get { if (TimeLeft == null) { return "order-calculatingtimeleft".Translate(); } else { return "order-timeleft".Translate() + ": " + TimeLeft; } } }


    }
}
