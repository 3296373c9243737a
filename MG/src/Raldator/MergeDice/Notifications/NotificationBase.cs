/*
 * Stores a notification's text and raises OnContentChanged only when an assignment changes it, so
 * assigning the same string again fires nothing.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Raldator.MergeDice.Notifications
{
    public class NotificationBase : MonoBehaviour
    {
        public UnityAction OnContentChanged { get; set; }

        public string Content
        {
            get => content;
            set 
            {
                if(content != value)
                {
                    content = value;
                    OnContentChanged?.Invoke();
                }
            }
        }

        private string content = string.Empty;
    }
}
