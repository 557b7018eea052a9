/*
 * Nests INavigationPage, a contract with a single OnAppearing method, inside a class.
 */
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Helper
{
    public class Interfaces
    {
        public interface INavigationPage
        {
            void OnAppearing();
        }
    }
}
