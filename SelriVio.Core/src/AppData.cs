using SQLiteNetExtensions.Attributes;

namespace SelriVio.Core
{
    /// <summary>
    /// The single stored row that names the active client and booster.
    /// </summary>
    public class AppData : Entity
    {
        [ForeignKey(typeof(Client))]
        public int ActiveClientId { get; set; }
        [ManyToOne(CascadeOperations = CascadeOperation.All)]
        public Client ActiveClient { get; set; }

        [ForeignKey(typeof(Booster))]
        public int ActiveBoosterId { get; set; }
        [ManyToOne(CascadeOperations = CascadeOperation.All)]
        public Booster ActiveBooster { get; set; }
    }
}
