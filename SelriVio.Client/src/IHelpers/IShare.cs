/*
 * Contract for sharing a URL together with a title and message.
 */
namespace SelriVio.Client.IHelpers
{
    public interface IShare
    {
        void ShareUrl(string title, string message, string url);
    }
}
