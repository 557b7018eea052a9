namespace SelriVio.Client.ClientSideV2
{
    public partial class MapPage : IHelpers.GoogleAnalHelper.TrackedPage
    {
    }
}
