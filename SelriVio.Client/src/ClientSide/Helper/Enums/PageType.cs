/*
 * Enumerates page kinds, where Registration is 0 and Settings is 1.
 */
namespace SelriVio.Client.ClientSide.Helper.Enums
{
    public enum PageType
    {
        Registration,
        Settings        
    }
}
