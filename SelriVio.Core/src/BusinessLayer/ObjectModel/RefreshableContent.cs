/*
 * Base for reloadable content: flags for a running or finished refresh, plus the last refresh
 * time.
 */
using System;

namespace SelriVio.Core.BusinessLayer.ObjectModel
{
    public class RefreshableContent
    {
        public bool OnRefreshing { get; set; }
        public bool IsRefreshed { get; set; }

        // Последний запуск Refresh функции.
        public DateTime LastRefreshed { get; set; }
    }
}
