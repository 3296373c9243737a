/*
 * Wires one movable chip of the corners puzzle to its stage. Init stores the stage and id, caches
 * the CanvasGroup and focus image, subscribes the chip body and each arrow to stage callbacks, and
 * hides the arrows. The stage then drives the chip through the other methods, which all use those
 * cached references, so Init has to run first.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using DG.Tweening;

namespace MG.Corners
{
    [RequireComponent(typeof(CanvasGroup))]
    public class MmgCornersChip : MonoBehaviour
    {
        public int ChipType 
        {
            get
            {
                return _chipType;
            }
        }

        public int Id
        {
            get
            {
                return _id;
            }
        }

        public bool Placed
        {
            get
            {
                return _placed;
            }
            set
            {
                _placed = value;
            }
        }

        [SerializeField, Tooltip("Type 1, 2, 3 or 4")] private int _chipType;
        [SerializeField] private PointerEventsHandler _chip;
        [SerializeField, Tooltip("Clockwise, starting from an up-arrow")] private PointerEventsHandler[] _arrows;

        private MmgCornersStage _mgManager;
        private CanvasGroup _canvasGroup;
        private PointerEnterHandler _peh;
        private GameObject _focusObject;
        private Image _focusObjectImage;
        private bool _placed;
        private int _id;

        private const float TWEEN_TIME = .3f;

        public void Init(MmgCornersStage mgManager, int id)
        {
            _mgManager = mgManager;
            _canvasGroup = GetComponent<CanvasGroup>();
            _id = id;
            _peh = _chip.GetComponent<PointerEnterHandler>();
            _focusObject = _peh.FocusObject;
            _focusObjectImage = _focusObject.GetComponent<Image>();

            _chip.OnMouseClick += (PointerEventsHandler a) => { _mgManager.OnChipClick(this); };
            for (int i = 0; i < _arrows.Length; i++)
            {
                // Copying the counter gives each handler its own value; capturing i itself would
                // make every arrow report _arrows.Length, since the for variable is shared across
                // iterations. Arrow 0 is up, then clockwise, matching the neighbor order the stage
                // builds.
                int direction = i;
                _arrows[i].OnMouseClick += (PointerEventsHandler a) => { _mgManager.OnArrowClick(direction); };
            }

            HideAllArrows();
        }

        public void HideAllArrows()
        {
            foreach(PointerEventsHandler a in _arrows)
            {
                a.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Each entry indexes _arrows. Arrows not listed keep their current state, so stale arrows
        /// stay visible unless hidden first.
        /// </summary>
        public void ShowArrows(List<int> indexes)
        {
            for (int i = 0; i < indexes.Count; i++)
            {
                _arrows[indexes[i]].gameObject.SetActive(true);
            }
        }

        public void SetRaycast(bool newValue)
        {
            _canvasGroup.blocksRaycasts = newValue;
        }

        public void AnimateAlpha(float newValue, Action onComplete = null) 
        {
            _canvasGroup.DOFade(newValue, TWEEN_TIME).OnComplete(()=> { onComplete?.Invoke(); });
        }

        /// <summary>
        /// True restores the idle look: the focus image is transparent and inactive and is set back
        /// on the pointer handler. False is the selected look: the image is fully opaque and
        /// active, and the handler's FocusObject is cleared.
        /// </summary>
        public void SetFocusObject(bool newState)
        {
            if (newState)
            {
                _focusObjectImage.color = new Color(1,1,1,0);
                _peh.FocusObject = _focusObject;
                _focusObject.SetActive(false);
            }
            else
            {
                _focusObjectImage.color = new Color(1, 1, 1, 1);
                _focusObject.SetActive(true);
                _peh.FocusObject = null;
            }
        }
    }
}
