namespace SelriVio.Client.IHelpers
{
    /// <summary>
    /// Analytics events of the platform, registered in DependencyService.
    /// </summary>
    public interface IGoogleAnalHelper
    {
        void CreateMessageHitEvent(string message, bool isFatal = true);
    }
}
