/*
 * Represents one rotating object. A click is forwarded to the stage, which turns it and stores its
 * angle, and the stage also toggles its raycasts. Its Connected flag is set by its own sign
 * objects on a link, and one pending callback lets a waiting drag object connect once the link
 * appears.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Doorbreaking
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MmgDoorbreakingRotatingObject : MonoBehaviour, IPointerClickHandler
    {
        private MmgDoorbreakingStage _mgManager;
        private int _id;
        private CanvasGroup _canvasGroup;
        private bool _connected;
        private Action _connectionNotification;
        
        public int Id => _id;

        public bool Connected => _connected;

        public Action ConnectionNotification
        {
            get => _connectionNotification;
            set => _connectionNotification = value;
        }

        public void Init(MmgDoorbreakingStage mgManager, int id)
        {
            _mgManager = mgManager;
            _id = id;
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            _mgManager.OnObjectClick(this);
        }

        public void SetRaycast(bool newValue)
        {
            _canvasGroup.blocksRaycasts = newValue;
        }

        /// <summary>
        /// Losing the link drops any pending callback, so a waiting drag object is not connected by
        /// a later link.
        /// </summary>
        public void SetConnected(bool isConnected)
        {
            _connected = isConnected;
            if (isConnected)
            {
                _connectionNotification?.Invoke();
            }
            else
            {
                _connectionNotification = null;
            }
        }
    }
}
