/*
 * Slides a set of items sideways from their recorded start positions when the object is pressed,
 * and slides them back on the next press. A static reference to the last opened menu is shared by
 * all instances, so opening one can first close another when the flag allows it. Each open or
 * close holds the input lock for the animation time and switches whether the items' canvas group
 * accepts input.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sirenix.OdinInspector;

namespace MG.Applymakeup
{
    public class MmgApplymakeupDropDownMenu : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private float _distance = 100;
        [SerializeField] private bool _isCloseAnotherWhenThisOpens = true;

        [SerializeField] private CanvasGroup _movableObjectsCanvasGroup;
        [SerializeField] private GameObject[] _movableObjects;
        private Vector3[] _movableObjectsStartLocalPositions;

        private bool _isOpened;

        /// <summary>
        /// Set on open but not cleared on close, so a later open can call Close on a menu that is
        /// already closed, which only replays the tween back to its start.
        /// </summary>
        private static MmgApplymakeupDropDownMenu _currentOpenedDropDownMenu = null;

        private static float ANIM_TIME = 0.4f;

        void Awake()
        {
            _movableObjectsStartLocalPositions = new Vector3[_movableObjects.Length];

            for (int i = 0; i < _movableObjects.Length; i++)
            {
                _movableObjectsStartLocalPositions[i] = _movableObjects[i].transform.localPosition;
            }
        }
        
        public void OnPointerDown(PointerEventData eventData)
        {
            if (_isOpened == false)
            {
                if (_currentOpenedDropDownMenu != null && _isCloseAnotherWhenThisOpens)
                {
                    _currentOpenedDropDownMenu.Close();
                }
                
                _currentOpenedDropDownMenu = this;

                Open();
            }
            else
            {
                Close();
            }
        }

        public void Open()
        {
            _isOpened = true;
            UpdateDropDownMenu();
        }

        public void Close()
        {
            _isOpened = false;
            UpdateDropDownMenu();
        }

        private void UpdateDropDownMenu()
        {
            LockController.Instance.Lock(this);

            _movableObjectsCanvasGroup.blocksRaycasts = _isOpened;
            _movableObjectsCanvasGroup.interactable = _isOpened;

            for (int i = 0; i < _movableObjects.Length; i++)
            {
                if (_isOpened)
                {
                    // Item i moves out by _distance * (i + 1), so with 100 the items end 100, 200
                    // and 300 units right of their starts.
                    _movableObjects[i].transform.DOLocalMove(_movableObjectsStartLocalPositions[i] + new Vector3(_distance * (i + 1),0,0), ANIM_TIME);
                }
                else
                {
                    _movableObjects[i].transform.DOLocalMove(_movableObjectsStartLocalPositions[i], ANIM_TIME);
                }
            }

            // The lock is released after the same time the tweens take.
            ProgramAnimationsManager.StartTimer(ANIM_TIME, () => {LockController.Instance.UnLock(this);});
        }
    }
}
