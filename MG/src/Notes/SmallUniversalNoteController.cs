/*
 * Controls a small clickable note that opens a linked big note. A click fades or animates the
 * small note away and then shows the big note, holding a lock during each transition.
 * Initialisation runs once, from Awake via Load or lazily from any caller that needs it. On
 * startup it hides notes whose event is already done and swaps in a replacement note if one is
 * set. The same object answers the hint system, using its parent zone, the zone gate or the
 * inventory to decide whether it still offers actions and which object to point at.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using DG.Tweening;

namespace Notes
{
    [RequireComponent(typeof(CanvasGroup))]
    public class SmallUniversalNoteController : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, ISelfLoadingEvent, IHintable, IDebuggable
    {
        [SerializeField]
        protected BigUniversalNoteController _bigNote = default;

        [SerializeField]
        protected SmallUniversalNoteController _replaceSmallNoteAfterFirstRead = default;

        [SerializeField] 
        protected bool _addCustomHideAnimation = false;
        
        [SerializeField]
        protected CustomAnimation _hideAnimation = default;
        
        [SerializeField] 
        protected bool _addCustomShowAnimation = false;

        [SerializeField]
        protected CustomAnimation _showAnimation = default;
        
       
        protected const float TWEEN_DURATION = 0.4f;

        protected CanvasGroup _canvasGroup = default;
        /// <summary>
        /// Set from the start of a click or state change until its completion callback, so repeated
        /// clicks during a transition are ignored.
        /// </summary>
        protected bool _isInTransition = false;
        protected bool _wasInited = false;

        /// <summary>
        /// Hint data cached on the first IsHintable call; later reparenting is not picked up.
        /// </summary>
        protected ZoneControllerBase _hintableRoot = null;  
        protected string _hintableRootName = null;  
        protected bool _isHintableInited = false;
        
        protected string _hintableName = null;
        
        
        
        public SmallUniversalNoteController ReplaceSmallNoteAfterFirstRead
        {
            get => _replaceSmallNoteAfterFirstRead;
        }
        
        public BigUniversalNoteController BigNote
        {
            get => _bigNote;
        }

        public bool AddCustomHideAnimation
        {
            get => _addCustomHideAnimation;
        }

        public bool AddCustomShowAnimation
        {
            get => _addCustomShowAnimation;
        }


        protected void Awake()
        {
            Load();
        }
        

        /// <summary>
        /// Child notes are initialised before the removal check, because that check reads
        /// ConvertToGetAfterReading from the big note and may activate the replacement note.
        /// </summary>
        public virtual void Init()
        {
            _canvasGroup = GetComponent<CanvasGroup>();
            
            _bigNote.Init();
            
            if (_replaceSmallNoteAfterFirstRead != null)
            {
                _replaceSmallNoteAfterFirstRead.Init();
            }
            
            CheckAndHandleRemoveOrReplacement();
            
            _wasInited = true;
        }

        public virtual void Load()
        {
            if (!_wasInited)
            {
                Init();
            }
        }
        
        
        
        public void AutoOpen()
        {
            ExecuteEvents.Execute(gameObject,
                new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
        }
        
        /// <summary>
        /// Example: an inactive note completes at once without running actions. An active one stops
        /// taking clicks, shrinks to zero over 0.15 s and is then saved as removed, while the big
        /// note's get steps start right away and report completion.
        /// </summary>
        public void Autoget(Action onComplete = null)
        {
            if (!_wasInited)
            {
                Init();
            }
            
            if (!gameObject.activeSelf)
            {
                onComplete?.Invoke();
                return;
            }

            _canvasGroup.blocksRaycasts = false;
            
            transform.DOScale(Vector3.zero, 0.15f).SetLink(gameObject, LinkBehaviour.KillOnDisable).OnComplete(() =>
            {
                SaveRemovement();
            });
           
            Executor.Execute(_bigNote.OnNoteGetAction.ActionSteps, null, () => onComplete?.Invoke());
        }
        
        
        
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (_isInTransition)
            {
                return;
            }
            
            _isInTransition = true;
            // Gives the big note a reference back to the note that opened it.
            _bigNote.SmallNote = this;

            // When either side uses a custom animation, the big note opens only after the small
            // note's hide completes; otherwise both start in the same frame.
            if (_addCustomHideAnimation || _bigNote.AddCustomShowAnimation)
            {
                ChangeSmallNoteState(false, () =>
                {
                    _bigNote.ChangeBigNoteState(true);
                });
            }
            else
            {
                ChangeSmallNoteState(false);
                _bigNote.ChangeBigNoteState(true);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            CursorManager.Instance.ShowCursor(CURSORTYPE.LOUPE, false);
        }
        
        public void OnPointerExit(PointerEventData eventData)
        {
            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, false);
        }

        
        public virtual void ChangeSmallNoteState(bool toShow, Action onComplete = null)
        {
            // On an inactive object it returns without calling onComplete, so a chained big-note
            // open never happens in that case.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }
            
            Lock(true);
            _isInTransition = true;

            void CompleteAction()
            {
                _isInTransition = false;
                Lock(false);
                onComplete?.Invoke();
            }

            // Example: hiding with _addCustomHideAnimation true plays the hide clip, while showing
            // with _addCustomShowAnimation false uses the alpha fade.
            if ((!toShow && _addCustomHideAnimation) || (toShow && _addCustomShowAnimation))
            {
                StartCoroutine(PerformCustomTransition(toShow, CompleteAction));
            }
            else
            {
                PerformStandardTransition(toShow, CompleteAction);
            }
        }
        
        protected virtual void PerformStandardTransition(bool toShow, Action onComplete)
        {
            // Alpha is snapped to the start value first, so the fade always covers the full range;
            // for example, show goes from 0 to 1 over 0.4 s.
            SetAlpha(toShow ? 0f : 1f);
            float targetAlpha = toShow ? 1f : 0f;
            
            // SetLink kills the tween when the object is disabled, so OnComplete is not called;
            // OnDisable clears the transition flag and the lock instead.
            _canvasGroup.DOFade(targetAlpha, TWEEN_DURATION).SetLink(gameObject, LinkBehaviour.KillOnDisable)
                .OnComplete(() => { onComplete?.Invoke(); });
        }

        protected IEnumerator PerformCustomTransition(bool toShow, Action onComplete)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound
                (toShow ? _showAnimation.Sound : _hideAnimation.Sound, false, 1f, 1f);
            
            var animation = toShow ? _showAnimation : _hideAnimation;
            
            
            // The animator must contain a clip whose name equals animation.Clip; otherwise Find
            // returns null and reading its length throws.
            var clip = Array.Find(animation.Animator.runtimeAnimatorController.animationClips,
                c => c.name == animation.Clip);
        
            animation.Animator.Play(animation.Clip, 0, 0f);
            // Completion is reported after the clip's full length has passed, whatever state the
            // animator is in by then.
            yield return StartCoroutine(WaitForSecondsHelper.WaitRoutine(clip.length));
        
            onComplete?.Invoke();
        }


        public void SetAlpha(float newValue)
        {
            _canvasGroup.alpha = newValue;
        }



        public virtual void SaveRemovement()
        {
            gameObject.SetActive(false);
            // The note is deactivated and marked done, so on the next load
            // CheckAndHandleRemoveOrReplacement hides it again if it has a replacement or converts
            // after reading.
            PlayerInfo.Instance.SetEventDone(gameObject);
            
            // Inactive parents are included in the search, so a note under a closed zone is still
            // removed from that zone's list.
            var zone = GetComponentInParent<ZZController>(true);
            if (zone != null)
                zone.RemoveActionFromList(gameObject, true);
        }
        

        protected virtual void CheckAndHandleRemoveOrReplacement()
        {
            // Only notes that change after first reading are handled here; other notes stay as
            // laid out in the scene.
            if (_replaceSmallNoteAfterFirstRead != null || _bigNote.ConvertToGetAfterReading)
            {
                if (IsEventDone(gameObject))
                {
                    gameObject.SetActive(false);
                    
                    var zone = GetComponentInParent<ZZController>(true);
                    if (zone != null)
                        zone.RemoveActionFromListInLoadingMode(gameObject, true);
                    
                    if (_replaceSmallNoteAfterFirstRead != null)
                    {
                        _replaceSmallNoteAfterFirstRead.gameObject.SetActive(true);
                    }
                }
            }
        }

        protected bool IsEventDone(GameObject eventObj)
        {
            return PlayerInfo.Instance.IsEventDone(eventObj);
        }

        
        
        protected void OnDisable()
        {
            // Resets visual and animator state so the note reappears fully visible when
            // re-enabled. Coroutines are stopped only during a transition, and the lock is always
            // released.
            _canvasGroup.alpha = 1f;
            
            if (_addCustomHideAnimation)
            {
                _hideAnimation.Animator.Rebind();
            }
            
            if (_addCustomShowAnimation)
            {
                _showAnimation.Animator.Rebind();
            }
                

            if (_isInTransition)
            {
                StopAllCoroutines();
                _isInTransition = false;
            }

            Lock(false);
        }
        

        protected void Lock(bool toLock)
        {
            if (LockController.Instance != null)
            {
                if (toLock)
                {
                    LockController.Instance.Lock(this);
                }
                else
                {
                    LockController.Instance.UnLock(this);
                }
            }
        }
        
        
        public bool HasActions()
        {
            if (!_wasInited)
            {
                Init();
            }
            
            // Requires the note to be active and still clickable, plus either a replacement note
            // or pending actions on the big note.
            return gameObject.activeSelf && _canvasGroup.blocksRaycasts && 
                (_replaceSmallNoteAfterFirstRead != null || _bigNote.HasActions());
        }

        public bool ShouldPlusBeActive()
        {
            // Also true while the big note is active and still has actions, even after the small
            // note has been hidden.
            return HasActions() || (_bigNote.gameObject.activeSelf && _bigNote.HasActions());
        }
        
        
        public bool MustBeAddedToLocationController()
        {
            // A note with a replacement, contained get events or conversion after reading is
            // always registered. Otherwise it is registered only if one of the four big-note
            // UnityEvents still has undone actions.
            if (_replaceSmallNoteAfterFirstRead == null && 
                (_bigNote.ContainedGetEvents == null || _bigNote.ContainedGetEvents.Count <= 0) &&
                !_bigNote.ConvertToGetAfterReading)
            {
                return _bigNote.DoesHaveUndoneActionsInUnityEvents(new [] 
                    {_bigNote.OnPreOpen, _bigNote.OnOpen, _bigNote.OnPreClose, _bigNote.OnClose}, false);
            }

            return true;
        }
   
        
        public string GetName()
        {
            if (_hintableName == null)
            {
                _hintableName = name;
            }

            return _hintableName;
        }

        public bool IsHintable()
        {
            if (!_isHintableInited)
            {
                _isHintableInited = true;
                
                _hintableRoot = GetComponentInParent<ZoneControllerBase>(true);
                _hintableRootName = _hintableRoot == null ? GetName() : _hintableRoot.name;
            }

            // When the root zone is visible, or there is no root and the note itself is visible,
            // the answer depends only on HasActions.
            if (
                (_hintableRoot != null && _hintableRoot.gameObject.activeInHierarchy) ||
                (_hintableRoot == null && gameObject.activeInHierarchy)
                )
            {
                return HasActions();
            }

            // A closed zone gate, or an inventory zone whose object is not in the inventory, makes
            // the note not hintable; otherwise an active note with actions stays hintable.
            if (_hintableRoot is ZZController zoneController && !zoneController.Gate.activeInHierarchy ||
                _hintableRoot is InvZoneController invZoneController
                && Inventory.Instance.FindObjectInInventory(_hintableRootName) == null
               )
            {
                return false;
            }
            
            return gameObject.activeSelf && HasActions();
        }
        
        public List<GameObject> GetHintTarget(ref bool isResetHint)
        {
            isResetHint = false;
            
            // _hintableRoot is filled by IsHintable, so before that call this returns the note
            // itself.
            if (gameObject.activeInHierarchy || _hintableRoot == null)
            {
                return new List<GameObject>{gameObject};
            }
            
            if (_hintableRoot is ZZController zoneController)
            {
                return new List<GameObject>{zoneController.Gate};
            }

            // For other roots, the hint points at the inventory item found by the cached root
            // name.
            return new List<GameObject> { Inventory.Instance.FindCompleteObjectInInventory(_hintableRootName)};
        }
        
        public List<string> GetObjectsBlockedByThis()
        {
            // Returns a new empty list on every call, so this note reports no blocked objects.
            return new List<string>();
        }
    }
}
