/*
 * Acts as a click target that holds at most one ladder and trades it with the stage's picked
 * ladder. A click while nothing is picked takes this slot's ladder, if it has one, and shows the
 * empty-slot sprite. A click while a ladder is picked places it here if the slot is empty, tweens
 * it onto the slot, clears the pick and writes slot contents into the stage state. Initialize must
 * be called with the stage before any click.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MG.Trespasser
{
    public class MgTrespasserLadderSlot : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private SpriteRenderer _ladderSlotSprite;

        [SerializeField]
        private MgTrespasserLadder _heldLadder;
        public MgTrespasserLadder HeldLadder { get { return _heldLadder; } set { _heldLadder = value; } }

        private MgTrespasserStage _stageController;

        public void Initialize(MgTrespasserStage stageController)
        {
            _stageController = stageController;
        }

        private void Start()
        {
            // The sprite marks an empty slot, so it is hidden when the scene starts with a ladder
            // in place.
            if (_heldLadder != null)
            {
                _ladderSlotSprite.gameObject.SetActive(false);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_stageController.PickedLadder == null)
            {
                TakeLadder();
            }
            else
            {
                SetLadder();
            }
        }

        private void TakeLadder()
        {
            // A picked player also counts, so a ladder cannot be taken while the player is being
            // dragged.
            if (_stageController.IsObjectPicked)
            {
                return;
            }

            if (_heldLadder == null)
            {
                return;
            }

            _stageController.SetPickedLadder(_heldLadder, this);
            _heldLadder = null;
            _ladderSlotSprite.gameObject.SetActive(true);
        }

        public void SetLadder()
        {
            if (_heldLadder != null)
            {
                return;
            }

            // Read before SetPickedLadder(null) clears the pick; that call also stops the ladder's
            // follow coroutine.
            _heldLadder = _stageController.PickedLadder;
            _heldLadder.transform.DOMove(transform.position, 0.4f);
            _stageController.SetPickedLadder(null);
            _stageController.UpdateLadderSlotsState();
            _ladderSlotSprite.gameObject.SetActive(false);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_heldLadder != null)
            {
                CursorManager.Instance.ShowCursor(CURSORTYPE.GET);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Resets the cursor whether or not the slot held a ladder.
            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);
        }
    }
}
