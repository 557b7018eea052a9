using System.Threading.Tasks;

namespace SelriVio.Client.IHelpers
{
    /// <summary>
    /// Interface for push notifications helper
    /// </summary>
    public interface IPushNotificationsHelper
    {
        /// <summary>
        /// Registers this instance.
        /// </summary>
        Task<bool> Register();

        /// <summary>
        /// Gets the fcm token.
        /// </summary>
        /// <returns>The fcm token.</returns>
        string GetFCMToken();

        /// <summary>
        /// Subscribes to topic.
        /// </summary>
        /// <returns><c>true</c>, if to topic subscribed, <c>false</c> otherwise.</returns>
        /// <param name="topic">Topic.</param>
        bool SubscribeToTopic(string topic);

        /// <summary>
        /// Unsubscribes from topic.
        /// </summary>
        /// <returns><c>true</c>, if from topic unsubscribed, <c>false</c> otherwise.</returns>
        /// <param name="topic">Topic.</param>
        bool UnsibscribeToTopic(string topic);
    }
}
