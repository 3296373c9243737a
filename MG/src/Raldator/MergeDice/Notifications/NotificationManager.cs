/*
 * While enabled, listens on NotificationEvents. For every message sent, it instantiates a copy of
 * the notification prefab under this transform and copies the message text into it; without a
 * prefab it logs an error instead.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Raldator.MergeDice.Notifications
{
    public class NotificationManager : MonoBehaviour
    {
        [SerializeField]
        private NotificationBase notificationPrefab;

        private void OnEnable()
        {
            NotificationEvents.OnSend += CreateNotification;
        }

        private void OnDisable()
        {
            NotificationEvents.OnSend -= CreateNotification;
        }

        private void CreateNotification(INotificationMessage notification)
        {
            if(notificationPrefab != null)
            {
                var clone = Instantiate(notificationPrefab, transform);
                clone.Content = notification.Content;
            }
            else
            {
                Debug.LogError("You have no notification prefab defined", this);
            }
        }
    }
}
