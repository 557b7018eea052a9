namespace SelriVio.Client.IHelpers.GoogleAnalHelper
{
    /// <summary>
    /// Marks a page reported to analytics.
    /// </summary>
    public interface ITrackedPage
    {
    }

    /// <summary>
    /// Marks a view reported to analytics.
    /// </summary>
    public interface ITrackedView
    {
    }
}
