/*
 * Handles one clickable small circle in the shaman village stage. Init caches the stage and the
 * focus object taken from the PointerEnterHandler on the same GameObject. A press is forwarded to
 * the stage, and the stage then drives the focus highlight and the correct-place marker. Init has
 * to run before SetFocusObject or a click, because both use the cached references.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Components;
using UnityEngine.UI;

namespace MG.Shamanvillage
{
    public class MmgShamanvillageCircle : MonoBehaviour, IPointerDownHandler
    {
        private int _id;
        private int _type;

        private MmgShamanvillageStage _mgManager;

        private PointerEnterHandler _peh;

        private GameObject _focusObject;
        private Image _focusObjectImage;

        private int _bigCircle;
        private int _position;

        [SerializeField] private GameObject _correctPlaceAdd;

        private const float TWEEN_DURATION = 0.3f;

        public int Id => _id;
        public int Type => _type;
        /// <summary>
        /// BigCircle and Position are only stored here; other code sets and reads them.
        /// </summary>
        public int BigCircle { get => _bigCircle; set => _bigCircle = value; }
        public int Position { get => _position; set => _position = value; }


        public void Init(int id, int type, MmgShamanvillageStage mgManager)
        {
            _id = id;
            _type = type;

            _mgManager = mgManager;

            _peh = GetComponent<PointerEnterHandler>();
            _focusObject = _peh.FocusObject;
            _focusObjectImage = _focusObject.GetComponent<Image>();
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            _mgManager.OnSmallCircleClick(this);
        }

        public void SetCorrectPlaceAdd(bool isActive)
        {
            _correctPlaceAdd.SetActive(isActive);
        }

        /// <summary>
        /// newState true hides the focus image: alpha 0, the object inactive and handed back to the
        /// handler. false shows it at full alpha and clears the handler's reference. When animated,
        /// the image first fades to the target alpha over TWEEN_DURATION while the lock is held,
        /// and the final state is applied in the completion callback.
        /// </summary>
        public void SetFocusObject(bool newState, bool isAnimated = false)
        {
            if (isAnimated)
            {
                LockController.Instance.Lock(this);
                _focusObjectImage.DOFade(newState ? 0 : 1, TWEEN_DURATION).OnComplete(() =>
                {
                    SetState();
                    LockController.Instance.UnLock(this); ;
                });
            }
            else
                SetState();

            void SetState()
            {
                if (newState)
                {
                    _focusObjectImage.color = new Color(1, 1, 1, 0);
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
}
