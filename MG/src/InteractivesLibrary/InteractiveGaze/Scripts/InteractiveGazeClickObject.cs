/*
 * Drives one clickable choice. A pointer click raises OnClick with this object.
 * SetClickObjectState fades the CanvasGroup in after activating the object, or fades it out over
 * 0.5 seconds and deactivates the object once the tween completes. SetWrongImage swaps the
 * variant's normal visual for its wrong-answer visual. GetActionSteps exposes the steps of the
 * attached action list.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace InteractivesLibrary.InteractiveGaze.Scripts
{
    public class InteractiveGazeClickObject : PointerEventsHandler
    {
        [SerializeField]
        private InteractiveGazeClickObjectVariant _variant;
        [SerializeField]
        private CanvasGroup _canvasGroup;
        [SerializeField]
        private ActionList _actionList;
        private const float TWEEN_TIME = 0.5f;

        public event Action<InteractiveGazeClickObject> OnClick;
        
        public System.Collections.Generic.List<ActionStep> GetActionSteps => _actionList.ActionSteps;
        public override void OnPointerClick(PointerEventData eventData)
        {
            OnClick?.Invoke(this);
        }

        public void SetClickObjectState(bool state)
        {
            if (state)
            {
                gameObject.SetActive(true);
                _canvasGroup.DOFade(1f, TWEEN_TIME);
            }
            else
            {
                OnClick -= OnClick;
                // Deactivation waits for the fade to finish, so the fade-out stays visible.
                _canvasGroup.DOFade(0f, TWEEN_TIME).OnComplete(() => { gameObject.SetActive(false); });
            }
        }

        public void SetWrongImage()
        {
            _variant.NormalColor.gameObject.SetActive(false);
            _variant.WrongColor.gameObject.SetActive(true);
        }
    }
}
