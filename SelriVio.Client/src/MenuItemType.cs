/*
 * Enumerates menu item kinds, numbered 0 through 5 in declaration order.
 */
namespace SelriVio.Client
{
    public enum MenuItemType
    {
        Page,
        RemoveCardAncor,
        Share,
        Help,
        PaymentCards,
        Support
        
    }
}
