using System.ComponentModel;

namespace SelriVio.Client.ClientSide.Pages.ClientPages.Models
{
    /// <summary>
    /// Base of the list models that tell the bound view of a changed property.
    /// </summary>
    public class BaseModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
