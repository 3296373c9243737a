/*
 * Mirrors the sibling NotificationBase's Content into a UI Text. OnEnable looks up the
 * NotificationBase and subscribes to it, OnDisable unsubscribes, and each content change rewrites
 * the text.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Raldator.MergeDice.Notifications
{
    [RequireComponent(typeof(NotificationBase))]
    internal class NotificationPresenter : MonoBehaviour, IInitializable
    {
        [SerializeField]
        private Canvas canvas;

        [SerializeField]
        private Text textComponent;

        private NotificationBase notificationBase;

        /// <summary>
        /// Also set in OnEnable, so a clone that GameManager never initializes still subscribes.
        /// </summary>
        void IInitializable.Initialize()
        {
            notificationBase = GetComponent<NotificationBase>();
        }

        private void Start()
        {
            // Uses whichever camera is Camera.main at Start; the canvas camera is not updated if
            // the main camera changes later.
            canvas.worldCamera = Camera.main;
        }

        private void Reset()
        {
            // Runs when the component is added or reset in the editor, filling both fields from
            // the first matching component on this object or its children.
            canvas = GetComponentInChildren<Canvas>();
            textComponent = GetComponentInChildren<Text>();
        }

        private void OnEnable()
        {
            notificationBase = GetComponent<NotificationBase>();
            if(notificationBase != null)
            {
                notificationBase.OnContentChanged += OnContentChanged;
            }    
        }

        private void OnDisable()
        {
            if (notificationBase != null)
            {
                notificationBase.OnContentChanged -= OnContentChanged;
            }
        }

        private void OnContentChanged()
        {
            textComponent.text = notificationBase.Content;
        }
    }
}
