/*
 * UI object that completes its owning click event when pressed. It takes raycasts only while it is
 * unlocked and visible and the event is not completed.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HOSystem
{
    public class UniversalHOStageClassicEventClickObject : AUniversalHOLockedObject, 
                                                         IPointerDownHandler
    {
        private UniversalHOStageClassicEventClick _universalHOStageClassicEventClick;
        
        #region Components

        private CanvasGroup _canvasGroup;
        
        #endregion

        /// <summary>
        /// Must run before any UpdateInput call, since UpdateInput reads both the event and the
        /// CanvasGroup set here.
        /// </summary>
        public void Init(UniversalHOStageClassicEventClick universalHOStageClassicEventClick)
        {
            _universalHOStageClassicEventClick = universalHOStageClassicEventClick;

            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public override void UpdateInput()
        {
            bool isBlockRaycast = !IsLocked && !IsHidden && !_universalHOStageClassicEventClick.IsCompleted;
            // With blocksRaycasts off, presses pass through, so OnPointerDown no longer reaches
            // this object.
            _canvasGroup.blocksRaycasts = isBlockRaycast;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_universalHOStageClassicEventClick != null)
            {
                _universalHOStageClassicEventClick.SetCompletedInRuntime();
            }
            else
            {
                Debug.LogWarning($"Object with name \"{name}\" - _universalHOStageClassicEventClick is null!", this);
            }
        }
    }
}
