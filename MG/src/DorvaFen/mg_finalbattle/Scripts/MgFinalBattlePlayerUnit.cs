/*
 * A unit on a final battle board that the player moves by dragging. A click starts a drag
 * coroutine that makes the unit follow the pointer. On each update the drag checks whether the
 * pointer is over one of the zones the subclass chose in SetCorrectZone. On release the unit
 * either snaps to that zone and raises OnPlayerUnitPlaced, or tweens back to where the drag began.
 * PlayerUnitInfo holds the state these steps share, including placement, base index and the Nika
 * units boosting this one. Init must run before any click, since it supplies the click sounds and
 * the zones that CheckCurrentZone iterates.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mg_finalbattle.Scripts
{
    /// <summary>
    /// Serialized unit data; hidden fields hold runtime placement, rotation and boost state.
    /// </summary>
    [Serializable]
    public class PlayerUnitInfo
    {
        public int AttackValue;
        public int StartZoneRotationAngle;

        [HideInInspector] public int Index;
        [HideInInspector] public int CurrentBaseIndex;
        [HideInInspector] public bool IsPlaced;
        [HideInInspector] public int BoostValue;
        [HideInInspector] public int CurrentZoneRotationAngle;
        [HideInInspector] public float StartPosX;
        [HideInInspector] public float StartPosY;
        /// <summary>
        /// Indexes of the Nika units whose boost is currently applied; trigger enter adds an index
        /// and trigger exit removes it.
        /// </summary>
        [HideInInspector] public List<int> BoostUnits;
    }

    /// <summary>
    /// Draggable unit that can only be dropped on the zones chosen by SetCorrectZone in its
    /// subclass.
    /// </summary>
    public abstract class MgFinalBattlePlayerUnit : PointerEventsHandler
    {
        public Action<MgFinalBattlePlayerUnit> OnPlayerUnitPlaced;
        public Action<MgFinalBattlePlayerUnit> OnRotationEnd;

        public PlayerUnitInfo PlayerUnitInfo;

        [SerializeField] protected Image _zoneNormal;
        [SerializeField] protected Image _zoneRed;
        [SerializeField] protected Collider2D _zoneCollider;
        [SerializeField] protected PointerEnterHandler _pointerEnterHandler;
        [SerializeField] private Image _image;
        
        /// <summary>
        /// Filled by the subclass; its order decides which zone wins when several report
        /// IsAboveZone at once.
        /// </summary>
        protected MgFinalBattleBaseZone[] _correctZones;

        /// <summary>
        /// Written by CheckCurrentZone on each drag update and read once by EndDrag.
        /// </summary>
        private MgFinalBattleBaseZone _currentZone;
        private Vector2 _startPos;
        private const float TWEEN_TIME = 0.5f;
        private Coroutine _dragCoroutine;
        /// <summary>
        /// True when the drag began on an already placed unit, so a failed drop restores it as
        /// placed.
        /// </summary>
        private bool _isReplaced;
        
        private AudioClip _firstClick;
        private AudioClip _secondClick;

        protected abstract void SetCorrectZone(MgFinalBattleBaseZone[] allZones, MgFinalBattleBaseZone[] shipZones, MgFinalBattleBaseZone[] seaZones);

        public void ResetReturn()
        {
            // The two-argument Vector3 constructor sets z to 0; IsPlaced and CurrentBaseIndex are
            // left unchanged here.
            transform.position = new Vector3(PlayerUnitInfo.StartPosX, PlayerUnitInfo.StartPosY);
            _zoneCollider.gameObject.SetActive(false);
        }

        public virtual void Init(MgFinalBattleStage stage, MgFinalBattleBaseZone[] allZones, MgFinalBattleBaseZone[] shipZones, MgFinalBattleBaseZone[] seaZones)
        {
            _firstClick = stage.GetFirstClickSound;
            _secondClick = stage.GetSecondClickSound;
                
            // Restores click input, which a drag turns off.
            _image.raycastTarget = true;
            _pointerEnterHandler.CursorType = CURSORTYPE.GET;

            // Correct zones are set even for unplaced units, since dragging needs them later.
            SetCorrectZone(allZones, shipZones, seaZones);

            if (!PlayerUnitInfo.IsPlaced)
            {
                return;
            }

            // Placed units snap onto their saved base zone and show the normal zone marker;
            // unplaced units keep their scene position.
            SetStartPosition(allZones);
            _zoneNormal.gameObject.SetActive(true);
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            base.OnPointerClick(eventData);
            // Picking up a placed unit marks it unplaced; _isReplaced makes a failed drop show its
            // zone again.
            if (PlayerUnitInfo.IsPlaced)
            {
                PlayerUnitInfo.IsPlaced = false;
                _isReplaced = true;
            }
            else
            {
                _isReplaced = false;
            }

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_firstClick);
            
            _startPos = transform.position;
            // While the unit follows the pointer its image stops catching raycasts; SetToZone or
            // the end of the return tween turns them back on.
            _image.raycastTarget = false;
            // Drawn last so the dragged unit renders above its siblings.
            transform.SetAsLastSibling();
            // The handle is kept so EndDrag can stop this drag coroutine.
            _dragCoroutine =
                StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateDragPosition, EndDrag, DRAGTYPE.DEFAULT));
        }

        protected virtual void OnTriggerEnter2D(Collider2D other)
        {
            MgFinalBattleNika nika = other.GetComponentInParent<MgFinalBattleNika>();
            // Each Nika boosts a unit only once, keyed by its index, so repeated enter events
            // don't stack.
            if (nika == null || 
                PlayerUnitInfo.BoostUnits.Exists(x=>x == nika.PlayerUnitInfo.Index))
            {
                return;
            }
            
            nika.ApplyBoost(this);
            PlayerUnitInfo.BoostUnits.Add(nika.PlayerUnitInfo.Index);
        }

        protected virtual void OnTriggerExit2D(Collider2D other)
        {
            MgFinalBattleNika nika = other.GetComponentInParent<MgFinalBattleNika>();
            if (nika == null ||
                !PlayerUnitInfo.BoostUnits.Exists(x=>x == nika.PlayerUnitInfo.Index))
            {
                return;
            }
            
            nika.RemoveBoost(this);
            // Removes by value, the same index that OnTriggerEnter2D added.
            PlayerUnitInfo.BoostUnits.Remove(nika.PlayerUnitInfo.Index);
        }

        protected virtual void SetStartPosition(MgFinalBattleBaseZone[] allZones)
        {
            // SetToZone saves BaseZoneInfo.Index here, and this line reads it back as a position
            // in allZones, so the two must match.
            transform.position = allZones[PlayerUnitInfo.CurrentBaseIndex].transform.position;
        }

        private void SetToZone()
        {
            transform.position = _currentZone.transform.position;
            PlayerUnitInfo.IsPlaced = true;
            PlayerUnitInfo.CurrentBaseIndex = _currentZone.BaseZoneInfo.Index;
            _image.raycastTarget = true;
        }

        private void ReturnToStart()
        {
            // Input is locked for the tween and unlocked in its callback, which is also when the
            // unit becomes clickable again.
            LockController.Instance.Lock(this);
            // For example, a unit picked up from a zone and dropped nowhere is placed again with
            // its normal marker. A unit that was never placed stays unplaced with no marker.
            PlayerUnitInfo.IsPlaced = _isReplaced;
            _zoneNormal.gameObject.SetActive(_isReplaced);
            _zoneRed.gameObject.SetActive(false);
            transform.DOMove(_startPos, TWEEN_TIME).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                _image.raycastTarget = true;
            });
        }

        private void UpdateDragPosition(DRAGTYPE obj)
        {
            CheckCurrentZone();
            // Shows the GET cursor (second argument false) on every update, so it is reapplied
            // each frame of the drag.
            CursorManager.Instance.ShowCursor(CURSORTYPE.GET, false);
            Vector2 currentPos = DragDropHelpMethods.GetPointerPosition();
            transform.position = currentPos;
        }

        private void EndDrag(DRAGTYPE obj)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_secondClick);
            
            // Stopping the coroutine first ensures no further updates move the unit after release.
            StopCoroutine(_dragCoroutine);
            // _currentZone is non-null only if the pointer was over a correct zone on the last
            // drag update.
            if (_currentZone != null)
            {
                SetToZone();
                OnPlayerUnitPlaced?.Invoke(this);
                // Cleared so a later EndDrag with no drag update in between cannot reuse this
                // zone.
                _currentZone = null;
            }
            else
            {
                ReturnToStart();
            }
        }

        private void CheckCurrentZone()
        {
            // The first hovered correct zone wins; otherwise the red zone shows and a drop returns
            // the unit.
            foreach (var correctZone in _correctZones)
            {
                if (correctZone.IsAboveZone)
                {
                    _currentZone = correctZone;
                    _zoneNormal.gameObject.SetActive(true);
                    _zoneRed.gameObject.SetActive(false);
                    return;
                }
            }

            _currentZone = null;
            _zoneNormal.gameObject.SetActive(false);
            _zoneRed.gameObject.SetActive(true);
        }
    }
}
