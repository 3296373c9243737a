/*
 * A static hub: Send forwards a message to all current OnSend subscribers and does nothing when
 * there are none.
 */
using UnityEngine.Events;

namespace Raldator.MergeDice.Notifications
{
    public static class NotificationEvents
    {
        public static UnityAction<INotificationMessage> OnSend;

        public static void Send(INotificationMessage notification)
        {
            OnSend?.Invoke(notification);
        }
    }
}
