using System;

namespace SelriVio.Client
{
    /// <summary>
    /// One entry of the side menu.
    /// </summary>
    public class MasterPageItem
    {
        public string Title { get; set; }
        public string IconSource { get; set; }
        public Type TargetType { get; set; }
        public MenuItemType ItemType { get; set; }
    }
}
