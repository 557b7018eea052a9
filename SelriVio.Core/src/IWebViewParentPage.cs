using System.Threading.Tasks;

namespace SelriVio.Core
{
    /// <summary>
    /// Implemented by pages that host a WebView, which report navigation and page loads here.
    /// </summary>
    public interface IWebViewParentPage
    {
        void AddressChanged();                          // WebView переходит на новую страницу, указанную в e.Uri.
        void PageLoaded();                              // WebView загрузил страницу.
        Task<bool> ShowMessage(string message);
        void DidStartNavigation(string url);
        void DidFinishNavigation(string url);
    }
}
