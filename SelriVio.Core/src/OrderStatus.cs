/*
 * Status lookup entity; Actual is held in memory only.
 */
using SQLite;

namespace SelriVio.Core
{
    public class OrderStatus : Entity
    {
        public string Name { get; set; }
        public bool IsActive { get; set; }
        [Ignore]
        public bool Actual { get; set; }
    }
}
