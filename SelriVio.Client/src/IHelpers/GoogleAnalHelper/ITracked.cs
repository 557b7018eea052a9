/*
 * Contract for objects with a Tag that report being opened, with optional extra text.
 */
namespace SelriVio.Client.IHelpers.GoogleAnalHelper
{
    public interface ITracked
    {
        string Tag { get; }

        void Opened(string additionalInfo=null);
    }
}
