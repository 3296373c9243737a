/*
 * A simple INotificationMessage value that only carries the notification's text.
 */
using UnityEngine;

namespace Raldator.MergeDice.Notifications
{
    public struct NotificationMessage : INotificationMessage
    {
        public NotificationMessage(string content)
        {
            Content = content;
        }

        public string Content { get; set; }
    }
}
