/*
 * Rotates a UI element by a fixed step on each click and tracks whether it has reached a
 * configured angle. A click tweens the root's z rotation over half a second, then writes the final
 * angle through State, which recomputes IsInRightPosition and raises OnRightRotation unless
 * IsLoading is set. LockController is locked when the tween starts and unlocked in its completion.
 * Init must run before SetInput, because it fetches the Image that SetInput toggles.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.UI;

namespace Interacitve.Breackingng
{
    public class ElementController : MonoBehaviour, IPointerClickHandler
    {
        public event Action<ElementController> OnRightRotation;
        [SerializeField]
        Transform _root;
        [SerializeField]
        int _rotateStep;
        [SerializeField]
        int _rightAngle;

        bool _isInRightPosition;
        int _startAngle;
        Image _image;
        bool _isLoading;
        public bool IsInRightPosition
        {
            get
            {
                return _isInRightPosition;
            }
        }
        public bool IsLoading { get { return _isLoading; } set { _isLoading = value; } }

        public int State
        {
            get
            {
                // The angle is rounded to the nearest int and kept in 0..359, so an angle such as
                // 89.9 reads as 90.
                return Mathf.RoundToInt(_root.localEulerAngles.z) % 360;
            }
            set
            {
                _root.localEulerAngles = new Vector3(0, 0, value);
                // The stored angle reads back in 0..359, so _rightAngle only ever matches when
                // given in that range: a setting of -90 never matches, since the root then reads
                // 270.
                if (Mathf.RoundToInt(_root.localEulerAngles.z) % 360 == _rightAngle)
                    _isInRightPosition = true;
                else
                    _isInRightPosition = false;
                // Init sets _isLoading to true, so writes to State raise no event until IsLoading
                // is set back to false.
                if (_isLoading == false)
                    OnRightRotation?.Invoke(this);
            }
        }
        public void Init()
        {
            _isLoading = true;
            _image = GetComponent<Image>();
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            int rotateTo = State + _rotateStep;
            // Wraps once past a full turn, for example State 270 plus step 90 gives 360, which
            // becomes 0.
            rotateTo = rotateTo >= 360 ? rotateTo - 360 : rotateTo;
            LockController.Instance.Lock(this);
            _root.DOLocalRotate(new Vector3(0, 0, rotateTo), 0.5f).OnComplete(() =>
            {
                State = rotateTo;
                LockController.Instance.UnLock(this);
            });
        }
        public void SetInput(bool state)
        {
            _image.raycastTarget = state;
        }
    }
}
