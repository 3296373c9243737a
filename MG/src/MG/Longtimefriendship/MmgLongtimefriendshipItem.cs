/*
 * Shows one movable item of a spring-cell puzzle; a press is forwarded to the stage, which holds
 * the item-to-cell pairing and decides what the press does. After a change, UpdateState reads this
 * item's cell back from the stage and reparents the item under that cell's transform, either at
 * once or hidden behind a fade. The correct and wrong lights are set by UpdateLights, which the
 * cell calls after its spring move ends, or at once without animation, so they settle after the
 * move. Init must run first, since every method uses the stage reference and the animated path
 * uses the CanvasGroup it fetches.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utilities;

namespace MG.Longtimefriendship
{
    /// <summary>
    /// Item placed in a spring cell; pressing it asks the stage to select or swap it.
    /// </summary>
    public class MmgLongtimefriendshipItem : MonoBehaviour, IPointerDownHandler
    {
        /// <summary>
        /// Each light group may be null or empty; every setter checks this and then skips that
        /// group.
        /// </summary>
        [SerializeField] private Image[] _selectionLights;
        [SerializeField] private Image[] _correctLights;
        [SerializeField] private Image[] _wrongLights;

        public static float ANIMATION_TIME = 0.5f;
        public static float LIGHT_ANIMATION_TIME = 0.1f;
        public static float CORRECT_WRONG_ANIMATION_TIME = 0.5f;
        
        /// <summary>
        /// The cell reads this to work out how far it sinks, so a heavier item pulls its cell
        /// lower.
        /// </summary>
        [SerializeField] private float _mass = 1f;
            
        private CanvasGroup _canvasGroup;

        private MmgLongtimefriendshipStage _mmgLongtimefriendshipStage;

        public CanvasGroup CanvasGroup => _canvasGroup;
        
        public float Mass => _mass;

        public void Init(MmgLongtimefriendshipStage mmgLongtimefriendshipStage)
        {
            _mmgLongtimefriendshipStage = mmgLongtimefriendshipStage;
            // CanvasGroup is required on this object; DOFade in UpdateState uses it.
            _canvasGroup = GetComponent<CanvasGroup>();
            
            SetCorrectLight(false, false);
            SetWrongLight(false, false);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _mmgLongtimefriendshipStage.OnClickItem(this);
        }

        public void UpdateState(bool isWithAnimation)
        {
            var currentCell = _mmgLongtimefriendshipStage.GetCellForItem(this);
            if (isWithAnimation)
            {
                // Both result lights fade out during the move; they come back only when
                // UpdateLights runs.
                SetCorrectLight(false, true);
                SetWrongLight(false, true);
                // Fades out, moves under the new cell while hidden, then fades in; the two halves
                // add up to ANIMATION_TIME.
                _canvasGroup.DOFade(0, ANIMATION_TIME/ 2)
                    .OnComplete(() =>
                    {
                        transform.SetParent(currentCell.transform);
                        transform.localPosition = Vector3.zero;
                        // Reset after reparenting so the item sits centred and unscaled in the
                        // cell.
                        transform.localScale = Vector3.one;
                        _canvasGroup.DOFade(1, ANIMATION_TIME/ 2);
                    });
            }
            else
            {
                // Without animation the item is placed at once and its lights are left unchanged
                // for UpdateLights to set.
                transform.SetParent(currentCell.transform);
                transform.localPosition = Vector3.zero;
                transform.localScale = Vector3.one;
            }
        }
        
        public void SetSelectionLight(bool state, bool isWithAnimation = false, Action endFunction = null)
        {
            if (_selectionLights != null && _selectionLights.Length > 0)
            {
                var resState = state ? 1 : 0;
                if (isWithAnimation)
                {
                    foreach (var image in _selectionLights)
                    {
                        image.DOFade(resState, LIGHT_ANIMATION_TIME);
                    }
                }
                else
                {
                    foreach (var image in _selectionLights)
                    {
                        image.SetColor(RGBA.Alpha, resState);
                    }
                }
            }

            // endFunction runs after the light fade only when there are lights to animate;
            // otherwise it runs at once.
            if (isWithAnimation && _selectionLights != null && _selectionLights.Length > 0)
            {
                // The callback is scheduled after the same LIGHT_ANIMATION_TIME that the fades
                // above use, so it fires once they end.
                ProgramAnimationsManager.StartTimer(LIGHT_ANIMATION_TIME, endFunction);
            }
            else
            {
                endFunction?.Invoke();
            }
        }

        /// <summary>
        /// Only alpha changes: 1 shows the lights and 0 hides them; with animation the change takes
        /// CORRECT_WRONG_ANIMATION_TIME.
        /// </summary>
        public void SetCorrectLight(bool state, bool isWithAnimation)
        {
            if (isWithAnimation)
            {
                if(_correctLights != null && _correctLights.Length > 0)
                {
                    foreach (var image in _correctLights)
                    {
                        image.DOFade(state ? 1 : 0, CORRECT_WRONG_ANIMATION_TIME);
                    }
                }
            }
            else
            {
                if (_correctLights != null && _correctLights.Length > 0)
                {
                    foreach (var image in _correctLights)
                    {
                        image.SetColor(RGBA.Alpha, state ? 1 : 0);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same rule as SetCorrectLight for the wrong lights; callers pass the opposite
        /// state so only one group ends up lit.
        /// </summary>
        public void SetWrongLight(bool state, bool isWithAnimation)
        {
            if (isWithAnimation)
            {
                if(_wrongLights != null && _wrongLights.Length > 0)
                {
                    foreach (var image in _wrongLights)
                    {
                        image.DOFade(state ? 1 : 0, CORRECT_WRONG_ANIMATION_TIME);
                    }
                }
            }
            else
            {
                if (_wrongLights != null && _wrongLights.Length > 0)
                {
                    foreach (var image in _wrongLights)
                    {
                        image.SetColor(RGBA.Alpha, state ? 1 : 0);
                    }
                }
            }
        }

        public void UpdateLights(bool isWithAnimation)
        {
            // The stage judges correctness from the current pairing; for example, true fades the
            // correct lights to 1 and the wrong lights to 0.
            var isItemWithCorrectCell = _mmgLongtimefriendshipStage.IsItemWithCorrectCell(this);
            if (isWithAnimation)
            {
                SetCorrectLight(isItemWithCorrectCell, true);
                SetWrongLight(!isItemWithCorrectCell, true);
            }
            else
            {
                SetCorrectLight(isItemWithCorrectCell, false);
                SetWrongLight(!isItemWithCorrectCell, false);
            }
        }
    }
}
