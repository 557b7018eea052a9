/*
 * Adds a menu toolbar item with the menu.png icon and an empty action to the given page.
 */
using System;
using Xamarin.Forms;

namespace SelriVio.Client.ClientSide.Helper
{
    public static class MainMenuHelper
    {
        public static void InitializeMenu(ContentPage Page)
        {
            Page.ToolbarItems.Add(new ToolbarItem("|||", "menu.png", new Action(() => { }), ToolbarItemOrder.Default, 0));
        }
    }
}
