/*
 * Lowers a cell from its resting point in proportion to the mass of the item the stage assigns to
 * it, stretches a spring image to match, and shows correct or wrong lights. Init must run first,
 * because it records the resting position and spring size that UpdateState and UpdateSpringImage
 * measure from, and it hides both light sets. UpdateState asks the stage for the cell's item and
 * moves the cell, either tweened or at once. Once the move ends, it lights both the cell and the
 * item from the stage's correctness check.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using Utilities;

namespace MG.Longtimefriendship
{
    public class MmgLongtimefriendshipCell : MonoBehaviour
    {
        [SerializeField] private Image[] _correctLights;
        [SerializeField] private Image[] _wrongLights;

        /// <summary>
        /// Shared by every cell. The settle tween takes this long, and the bounce takes a quarter
        /// of it to go out and half of it to come back.
        /// </summary>
        public static float ANIMATION_TIME = 0.5f;
        public static float CORRECT_WRONG_ANIMATION_TIME = 0.5f;

        /// <summary>
        /// Divisor for the item's mass, so a larger value makes the cell sink less. Example: mass 3
        /// with spring 1.5 lowers the cell by 200 units.
        /// </summary>
        [SerializeField] private float _spring = 1f;
        
        [SerializeField] private RectTransform springImage;

        
        private MmgLongtimefriendshipStage _mmgLongtimefriendshipStage;
        
        /// <summary>
        /// Resting position captured in Init. Every drop is measured from it rather than from the
        /// current position, so repeated updates do not add up.
        /// </summary>
        private Vector3 _defaultLocalPosition;
        
        private Vector2 _defaultSpringImageSizeDelta;

        public void Init(MmgLongtimefriendshipStage mmgLongtimefriendshipStage)
        {
            _mmgLongtimefriendshipStage = mmgLongtimefriendshipStage;
            _defaultLocalPosition = transform.localPosition;
            SetCorrectLight(false, false);
            SetWrongLight(false, false);
            if (springImage != null)
            {
                // Without a spring image the stored size stays zero and UpdateSpringImage
                // skips the resize.
                _defaultSpringImageSizeDelta = springImage.sizeDelta;
            }
        }

        public void UpdateState(bool isWithAnimation)
        {
            var currentPosition = _defaultLocalPosition;
            var currentItem = _mmgLongtimefriendshipStage.GetItemForCell(this);
            // The drop is 100 units per unit of mass divided by spring. Example: mass 2 with
            // spring 1 places the cell 200 units below rest.
            currentPosition -= new Vector3(0, 100 * (currentItem.Mass / _spring), 0);
            
            if (isWithAnimation)
            {
                // Stops any running move on this transform, so a new update neither fights an
                // earlier tween nor runs that tween's old completion.
                DOTween.Kill(transform);
                // When the target equals the current position there is nothing to travel, so the
                // else branch plays a small bounce to show that the update happened.
                if (transform.localPosition != currentPosition)
                {
                    // Lights change only when the move completes, so the result is revealed as the
                    // cell settles.
                    transform.DOLocalMove(currentPosition, ANIMATION_TIME)
                        .OnComplete(() =>
                        {
                            UpdateLights(true);
                            currentItem.UpdateLights(true);
                        });
                }
                else
                {
                    // Integer Random.Range excludes its upper bound, so the jolt is between -10
                    // and 9 units.
                    var randOffset = Random.Range(-10, 10);
                    transform.DOLocalMove(currentPosition + new Vector3(0, randOffset, 0), ANIMATION_TIME/ 4f)
                        .OnComplete(() => transform.DOLocalMove(currentPosition, ANIMATION_TIME / 2f)
                            .OnComplete(() =>
                            {
                                UpdateLights(true);
                                currentItem.UpdateLights(true);
                            }));
                }
            }
            else
            {
                transform.localPosition = currentPosition;
                UpdateLights(false);
                currentItem.UpdateLights(false);
            }
            // Called right after the move starts, so the spring's size tween runs alongside the
            // cell's movement rather than after it.
            UpdateSpringImage(currentPosition, isWithAnimation);
        }

        /// <summary>
        /// Only alpha changes, so the images keep their colour. A null or empty array does nothing.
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
            // Exactly one light set ends up on: the correct set when the stage reports a match,
            // the wrong set otherwise.
            var isCellWithCorrectItem = _mmgLongtimefriendshipStage.IsCellWithCorrectItem(this);
            if (isWithAnimation)
            {
                SetCorrectLight(isCellWithCorrectItem, true);
                SetWrongLight(!isCellWithCorrectItem, true);
            }
            else
            {
                SetCorrectLight(isCellWithCorrectItem, false);
                SetWrongLight(!isCellWithCorrectItem, false);
            }
        }

        public void UpdateSpringImage(Vector3 currentCellPosition, bool isWithAnimation)
        {
            if (springImage == null) return;
            // The offset is positive when the cell sits below rest, and the spring's height
            // shrinks by it while its width is kept. Example: a 300-high image with a 200 offset
            // becomes 100 high.
            var offset = _defaultLocalPosition.y - currentCellPosition.y;
            if (isWithAnimation)
            {
                springImage.DOSizeDelta(new Vector2(_defaultSpringImageSizeDelta.x,
                    _defaultSpringImageSizeDelta.y - offset), ANIMATION_TIME);
            }
            else
            {
                springImage.sizeDelta = new Vector2(_defaultSpringImageSizeDelta.x,
                    _defaultSpringImageSizeDelta.y - offset);
            }
        }
    }
}
