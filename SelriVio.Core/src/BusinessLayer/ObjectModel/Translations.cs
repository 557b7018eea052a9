using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using SelriVio.Core.BusinessLayer.ObjectModel;      // RefreshableContent

namespace SelriVio.Core.BusinessLayer.ObjectModel
{
    /// <summary>
    /// Keys use the default comparer, so lookups are case-sensitive.
    /// </summary>
    public class Translations : RefreshableContent
    {
        /// <summary>
        /// Словарь типа [Номер ключа; Перевод фразы].
        /// </summary>
        public Dictionary<string, string> Items { get; set; }
    }
}
