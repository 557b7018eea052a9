namespace SelriVio.Core
{
    /// <summary>
    /// Platform contract for reading the device's own phone number.
    /// </summary>
    public interface IPhoneManager
    {
        string GetOwnPhoneNumber();     // Выполняется только в случае, когда устройство является собственно телефоном и с него был вызван диалог выбора "Кем вы являетесь?".
    }
}
