namespace SelriVio.Core.BusinessLayer.ObjectModel
{
    /// <summary>
    /// Id is kept as a string, as is AppState.BoosterCarId.
    /// </summary>
    public class CompanyCar
    {
        /// <summary>
        /// Идентификатор авто. 
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// Название авто.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Признак, выбран ли этот авто?
        /// </summary>
        public bool IsCurrent { get; set; }
    }
}
