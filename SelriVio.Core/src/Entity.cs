using SQLite;

namespace SelriVio.Core
{
    /// <summary>
    /// Base of every stored entity: one auto-increment key.
    /// </summary>
    public abstract class Entity
    {
        [PrimaryKey, AutoIncrement]
        public int? Id { get; set; }
    }
}
