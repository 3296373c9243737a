/*
 * Shows a full-size note that opens from a small note and closes back to it. It animates with
 * either a DOTween move-and-scale or an Animator clip, can page through several canvases, and can
 * end as an inventory "get" event instead of closing. Init has to run before the first open
 * because it resolves the back screen, the parent zone and the sounds. Every click on the note or
 * its back screen goes through ChooseActionForNote, which turns a page, gets the note or closes
 * it. ChangeBigNoteState then drives the open or close, guarded by _isInTransition and
 * LockController locking. _smallNote can be swapped for its replacement during closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Notes
{
    /// <summary>
    /// The pointer handlers drive the cursor and clicks, and the IDebuggable members tell the hint
    /// system whether this note still has something to do and which object to point at.
    /// </summary>
    public class BigUniversalNoteController : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, IDebuggable
    {
        #region variables

        /// <summary>
        /// Duration in seconds of the open and close move-and-scale tweens.
        /// </summary>
        protected const float TWEEN_DURATION = 0.4f;
        /// <summary>
        /// Duration in seconds of each page's fade out and fade in.
        /// </summary>
        protected const float TURN_PAGE_DURATION = 0.4f;

        /// <summary>
        /// Read only by HasActions and GetHint; an entry counts only while it is active and its
        /// CanvasGroup blocks raycasts.
        /// </summary>
        [SerializeField] List<GameObject> _containedGetEvents;
        /// <summary>
        /// Seconds to wait before executing a step list whose first step is SHOWBBT.
        /// </summary>
        [SerializeField] protected float _waitTimeBeforeBbt = 2;
        /// <summary>
        /// Runs after every completed open, in addition to the first page's own steps.
        /// </summary>
        [SerializeField] protected List<ActionStep> _stepsOnEachOpen;

        /// <summary>
        /// When true, clicks turn through _pages before the note can close or be got; PreparePages
        /// needs at least two pages.
        /// </summary>
        [SerializeField] protected bool _isMultipage;
        [SerializeField] protected bool _disablePagesTurnSound;
        [SerializeField] protected BigUniversalNotePage[] _pages;

        [Space]
        [SerializeField] protected bool _convertToGetAfterReading;
        /// <summary>
        /// Its GameObject is activated by GetBigNoteToInventory.
        /// </summary>
        [SerializeField] protected OnEnableEvent _onNoteGetAction;

        [SerializeField] protected UnityEvent _onPreOpen;
        [SerializeField] protected UnityEvent _onOpen;
        [SerializeField] protected UnityEvent _onPreClose;
        [SerializeField] protected UnityEvent _onClose;

        [SerializeField, Tooltip("Use show/hide sounds for non-paper notes: 'read_get_open' and 'read_get_close' sounds from CommonAudioPack")] protected bool _useNotPaperNoteGetSounds;

        [SerializeField] protected bool _addCustomHideAnimation;
        [SerializeField] protected CustomAnimation _hideAnimation;

        [SerializeField] protected bool _addCustomShowAnimation;
        [SerializeField] protected CustomAnimation _showAnimation;

        /// <summary>
        /// Assigned from outside through SmallNote. It is the position the note flies from and to,
        /// and it is reactivated on close. ReplaceSmallNote can swap it for its replacement.
        /// </summary>
        protected SmallUniversalNoteController _smallNote;

        /// <summary>
        /// Decided in Init from the parent zone; it selects a cloned per-open back screen or the
        /// shared interface one.
        /// </summary>
        protected NoteType _noteType;

        /// <summary>
        /// True from the start of an open, close or page turn until its completion callback;
        /// CloseNote and TurnPages return early while it is set.
        /// </summary>
        protected bool _isInTransition;

        protected ZoneControllerBase _parentZone;
        protected BigNotesBackscreenController _interfaceBackScreen;
        /// <summary>
        /// For OnLocation notes this is a clone created on each open and destroyed on close; for
        /// InPlayer notes it is the shared interface back screen, which is only hidden.
        /// </summary>
        protected GameObject _noteBackScreen;
        protected Button _noteBackScreenButton;
        protected PointerEnterHandler _backScreenPointerEnterHandler;

        /// <summary>
        /// Captured in Init; after closing, the note returns here, or is destroyed if it had no
        /// parent.
        /// </summary>
        protected Transform _initialParent;

        /// <summary>
        /// Lets TurnPages stop the pending steps of the page being left.
        /// </summary>
        protected Coroutine _pagesStepsRoutine;
        protected int _currentPage;

        /// <summary>
        /// Makes OnDisable reactivate the replacement small note when the big note is deactivated
        /// during a close.
        /// </summary>
        protected bool _setSmallNoteActiveOnDisable;
        protected bool _wasInited;

        protected AudioClip _showSound, _hideSound;

        #endregion


        #region properties

        public List<GameObject> ContainedGetEvents { get => _containedGetEvents; }
        public bool ConvertToGetAfterReading { get => _convertToGetAfterReading; }

        public SmallUniversalNoteController SmallNote { set => _smallNote = value; }
        public NoteType NoteType { get => _noteType; }

        public OnEnableEvent OnNoteGetAction { get => _onNoteGetAction; }

        public UnityEvent OnPreOpen { get => _onPreOpen; }
        public UnityEvent OnOpen { get => _onOpen; }
        public UnityEvent OnPreClose { get => _onPreClose; }
        public UnityEvent OnClose { get => _onClose; }

        public bool AddCustomHideAnimation { get => _addCustomHideAnimation; }
        public bool AddCustomShowAnimation { get => _addCustomShowAnimation; }

        #endregion


        #region public interface

        /// <summary>
        /// Runs only once; later calls return at once because of _wasInited.
        /// </summary>
        public virtual void Init()
        {
            if (_wasInited)
                return;

            _interfaceBackScreen = GetInterfaceBackScreen();
            _initialParent = transform.parent;
            _parentZone = GetComponentInParent<ZoneControllerBase>(true);
            // A ZZController parent zone or no zone at all gives OnLocation; any other
            // ZoneControllerBase parent gives InPlayer.
            _noteType = _parentZone != null ? (_parentZone is ZZController ? NoteType.OnLocation : NoteType.InPlayer) : NoteType.OnLocation;

            SetSounds();

            _wasInited = true;
        }

        /// <summary>
        /// A custom animation's sound is used only when that animation is enabled and its Sound is
        /// set; otherwise a common clip is chosen, with _useNotPaperNoteGetSounds switching to the
        /// non-paper pair.
        /// </summary>
        protected void SetSounds()
        {
            if (_addCustomShowAnimation && _showAnimation.Sound != null)
                _showSound = _showAnimation.Sound;
            else
                _showSound = _useNotPaperNoteGetSounds ? StaticInstance<AudioSystem>.Instance.FindClip(CommonSounds.read_get_open) : StaticInstance<AudioSystem>.Instance.FindClip(CommonSounds.paperzoom);

            if (_addCustomHideAnimation && _hideAnimation.Sound != null)
                _hideSound = _hideAnimation.Sound;
            else
                _hideSound = _useNotPaperNoteGetSounds ? StaticInstance<AudioSystem>.Instance.FindClip(CommonSounds.read_get_close) : StaticInstance<AudioSystem>.Instance.FindClip(CommonSounds.paperzoom_out);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            ChooseActionForNote();
        }


        /// <summary>
        /// Ignored while a transition runs. Stopping coroutines first cancels pending step lists
        /// before the close starts.
        /// </summary>
        public void CloseNote()
        {
            if (_isInTransition)
                return;

            _isInTransition = true;
            StopAllCoroutines();

            // If the big note hides with a custom animation, or the small note about to reappear
            // (the replacement if any) shows with one, the small note is restored only in the
            // completion callback, after the big note's transition has ended.
            if (_addCustomHideAnimation || (_smallNote.ReplaceSmallNoteAfterFirstRead != null && _smallNote.ReplaceSmallNoteAfterFirstRead.AddCustomShowAnimation) || (_smallNote.ReplaceSmallNoteAfterFirstRead == null && _smallNote.AddCustomShowAnimation))
            {
                // ChangeBigNoteState swaps _smallNote to the replacement before the callback runs.
                // HandleOperationsAfterClosing deactivates this object, and the resulting
                // OnDisable then activates the replacement.
                if (_smallNote.ReplaceSmallNoteAfterFirstRead != null)
                    _setSmallNoteActiveOnDisable = true;

                ChangeBigNoteState(false, () => 
                {
                    if (_smallNote == null)
                        return;

                    _smallNote.gameObject.SetActive(true);
                    _setSmallNoteActiveOnDisable = false;
                    _smallNote.ChangeSmallNoteState(true);
                });
            }
            else
            {
                // Standard case: the small note is reactivated at once, while the big note is
                // still shrinking toward it.
                ChangeBigNoteState(false);
                _smallNote.gameObject.SetActive(true);
                _smallNote.ChangeSmallNoteState(true);
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            if (_convertToGetAfterReading)
            {
                // Matches ChooseActionForNote: the GET cursor appears only where a click would
                // actually get the note.
                if (!_isMultipage || _currentPage == _pages.Length - 1)
                {
                    CursorManager.Instance.ShowCursor(CURSORTYPE.GET, false);
                    return;
                }
            }

            CursorManager.Instance.ShowCursor(CURSORTYPE.FINGER, false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT, false);
        }

        public void SetYPosition(float newYPosition)
        {
            transform.localPosition = new Vector2(transform.localPosition.x, newYPosition);
        }

        public void SetXPosition(float newXPosition)
        {
            transform.localPosition = new Vector2(newXPosition, transform.localPosition.y);
        }

        public void SetScale(float newScale)
        {
            transform.localScale = new Vector3(newScale, newScale, newScale);
        }

        /// <summary>
        /// Sets the transition flag and locks input, then prepares: opening makes this the active
        /// note, and closing clears it and swaps in any replacement small note. Runs the custom or
        /// standard transition, whose callback finishes closing before it unlocks, fires the open
        /// or close event, and calls onComplete last.
        /// </summary>
        public virtual void ChangeBigNoteState(bool toOpen, Action onComplete = null)
        {
            _isInTransition = true;
            Lock(true);

            if (toOpen)
            {
                PlayerInfo.Instance.ActiveNote = this;
                PrepareForOpening();
                _onPreOpen.Invoke();
            }
            else
            {
                SetToNullActiveNote();
                
                // The replacement is swapped in before the transition, so the standard hide tween
                // flies to the replacement's position.
                if (_smallNote.ReplaceSmallNoteAfterFirstRead != null)
                    ReplaceSmallNote();
                    
                _onPreClose.Invoke();
            }

            // The custom animation is chosen per direction, so one direction can use an Animator
            // clip and the other the tween.
            if ((!toOpen && _addCustomHideAnimation) || (toOpen && _addCustomShowAnimation))
                StartCoroutine(PerformCustomTransition(toOpen, () => 
                {
                    if(!toOpen)
                        HandleOperationsAfterClosing();

                    _isInTransition = false;
                    Lock(false);

                    if (toOpen)
                    {
                        _onOpen.Invoke();
                        ExecuteStepsAfterReading();
                    }
                    else
                    {
                        _onClose.Invoke();
                    }

                    onComplete?.Invoke();
                }));
            else
                PerformStandardTransition(toOpen, () =>
                {
                    if (!toOpen)
                        HandleOperationsAfterClosing();

                    _isInTransition = false;
                    Lock(false);

                    if (toOpen)
                    {
                        _onOpen.Invoke();
                        ExecuteStepsAfterReading();
                    }
                    else
                    {
                        _onClose.Invoke();
                    }

                    onComplete?.Invoke();
                });
        }

        /// <summary>
        /// Showing moves to local (0,0) at scale one; hiding moves to the small note at scale zero.
        /// Only the scale tween reports completion, which works because both tweens share
        /// TWEEN_DURATION. KillOnDisable kills both tweens if the note is deactivated, so
        /// onComplete is then not invoked.
        /// </summary>
        protected void PerformStandardTransition(bool toShow, Action onComplete)
        {
            Vector3 bigNoteScale = toShow ? Vector3.one : Vector3.zero;
            // When hiding, the note flies to the small note's position. The world point is
            // converted into the parent's space before being used as a local move target.
            Vector2 bigNotePosition = toShow ? new Vector2(0, 0) : (Vector2)transform.parent.InverseTransformPoint(_smallNote.transform.position);

            StaticInstance<AudioSystem>.Instance.PlayEffectSound(toShow ? _showSound : _hideSound, false);

            transform.DOLocalMove(bigNotePosition, TWEEN_DURATION).SetLink(gameObject, LinkBehaviour.KillOnDisable);
            transform.DOScale(bigNoteScale, TWEEN_DURATION).SetLink(gameObject, LinkBehaviour.KillOnDisable).OnComplete(() => { onComplete?.Invoke(); });
        }

        /// <summary>
        /// Looks up the clip by name among the controller's clips, plays it from time 0 on layer 0
        /// and waits for its length before completing.
        /// </summary>
        protected IEnumerator PerformCustomTransition(bool toShow, Action onComplete)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(toShow ? _showSound : _hideSound, false);
            CustomAnimation animation = toShow ? _showAnimation : _hideAnimation;

            var clip = Array.Find(animation.Animator.runtimeAnimatorController.animationClips, c => c.name == animation.Clip);
            animation.Animator.Play(animation.Clip, 0, 0);
            yield return StartCoroutine(WaitForSecondsHelper.WaitRoutine(clip.length));

            onComplete?.Invoke();
        }

        /// <summary>
        /// Clears the active note only if it is this one, so a note closing late does not clear a
        /// different active note.
        /// </summary>
        protected void SetToNullActiveNote()
        {
            // PlayerInfo nullable in editor
            if (PlayerInfo.Instance && PlayerInfo.Instance.ActiveNote == this)
                PlayerInfo.Instance.ActiveNote = null;
        }

        /// <summary>
        /// Records the current small note as removed, points _smallNote at its replacement and
        /// refreshes the inventory zone's plus indicator when the player is in one.
        /// </summary>
        protected void ReplaceSmallNote()
        {
            _smallNote.SaveRemovement();
            _smallNote = _smallNote.ReplaceSmallNoteAfterFirstRead;

            ZoneControllerBase _playerActiveZone = PlayerInfo.Instance.ActiveZone;
            if (_playerActiveZone != null && _playerActiveZone is InvZoneController)
                (_playerActiveZone as InvZoneController).UpdatePlusActivity();
        }

        protected void PrepareForOpening()
        {
            // Closing the parent zone while the note is open runs the same teardown as a normal
            // close; HandleOperationsAfterClosing removes this listener.
            if (_parentZone != null)
                _parentZone.OnClose.AddListener(HandleOperationsAfterClosing);

            // Without a custom show animation, the tween starts from the small note's position at
            // zero scale.
            if (!_addCustomShowAnimation)
            {
                transform.position = _smallNote.transform.position;
                transform.localScale = Vector3.zero;
            }

            if (_isMultipage)
                PreparePages();

            if (_noteType == NoteType.OnLocation)
            {
                // OnLocation: a back screen clone is created under the player's active zone, and
                // the note becomes its last sibling so it draws above the clone.
                _noteBackScreen = Instantiate(_interfaceBackScreen.gameObject, PlayerInfo.Instance.ActiveZone.transform);
                _noteBackScreenButton = _noteBackScreen.GetComponent<Button>(); // button click вызывает ChooseActionForNote, который по умолчанию ведет себя как закрытие записки
                _backScreenPointerEnterHandler = _noteBackScreen.GetComponent<PointerEnterHandler>();

                transform.SetParent(_noteBackScreen.transform.parent);
                transform.SetAsLastSibling();
            }
            else
            {
                // InPlayer: the shared back screen is reused and the note becomes its child.
                _noteBackScreen = _interfaceBackScreen.gameObject;
                _noteBackScreenButton = _interfaceBackScreen.Button;
                _backScreenPointerEnterHandler = _interfaceBackScreen.PointerEnterHandler;

                transform.SetParent(_noteBackScreen.transform);
            }

            // The button may still hold a listener from a previously opened note, so all listeners
            // are cleared before this note's handler is added.
            _noteBackScreenButton.onClick.RemoveAllListeners();
            _noteBackScreenButton.onClick.AddListener(() => ChooseActionForNote());

            if (_convertToGetAfterReading)
            {
                // Multipage notes set the GET cursor and particles later, in TurnPages, when the
                // last page is reached.
                if (!_isMultipage)
                {
                    _backScreenPointerEnterHandler.CursorType = CURSORTYPE.GET;

                    if (TryGetComponent(out GetEventParticles particles))
                        particles.enabled = true;
                }
            }

            _noteBackScreen.SetActive(true);
            gameObject.SetActive(true);
            // Drops the handle of a routine left over from a previous open.
            _pagesStepsRoutine = null;
        }

        /// <summary>
        /// Runs at the end of a close or when the parent zone closes; it unsubscribes itself, so a
        /// zone close after the note has closed does nothing.
        /// </summary>
        protected void HandleOperationsAfterClosing()
        {
            if (_parentZone != null)
                _parentZone.OnClose.RemoveListener(HandleOperationsAfterClosing);

            // Deactivating triggers OnDisable, which performs the remaining cleanup.
            gameObject.SetActive(false);

            if (_initialParent != null)
                transform.SetParent(_initialParent);
            else
                Destroy(gameObject);

            RemoveBackscreen();
        }


        /// <summary>
        /// Destroys the OnLocation clone or hides the shared InPlayer back screen.
        /// </summary>
        protected void RemoveBackscreen()
        {
            if (_noteType == NoteType.OnLocation)
                Destroy(_noteBackScreen);
            else
                _interfaceBackScreen.gameObject.SetActive(false);
        }

        /// <summary>
        /// The open steps and the first page's steps may run side by side; only the page routine's
        /// handle is kept, so that TurnPages can stop it.
        /// </summary>
        protected void ExecuteStepsAfterReading()
        {
            if (_stepsOnEachOpen != null && _stepsOnEachOpen.Count > 0)
                StartCoroutine(WaitAndExecuteStepsOnEachOpen(_stepsOnEachOpen));

            if (_isMultipage && _pages[0].StepsOnEachPageOpen != null && _pages[0].StepsOnEachPageOpen.Count > 0)
                _pagesStepsRoutine = StartCoroutine(WaitAndExecuteStepsOnEachOpen(_pages[0].StepsOnEachPageOpen));
        }

        /// <summary>
        /// Some steps in list have their own delay (SHOWAWAITNOTE) and some - no (SHOWBBT)
        /// </summary>
        protected IEnumerator WaitAndExecuteStepsOnEachOpen(List<ActionStep> steps)
        {
            // Only the first step decides the delay: a list starting with SHOWBBT waits
            // _waitTimeBeforeBbt, and any other list runs at once.
            if (steps[0].Steptype == STEPTYPE.SHOWBBT)
                yield return new WaitForSeconds(_waitTimeBeforeBbt);

            Executor.Execute(steps);
            _pagesStepsRoutine = null;
        }

        /// <summary>
        /// Uses this note as the lock owner; does nothing when no LockController exists.
        /// </summary>
        protected void Lock(bool toLock)
        {
            if (LockController.Instance)
            {
                if (toLock)
                    LockController.Instance.Lock(this);
                else
                    LockController.Instance.UnLock(this);
            }
        }

        /// <summary>
        /// Cleans up after both normal closes and abrupt deactivation. Rebinding resets the
        /// Animators so the next clip starts from default poses. Coroutines are stopped if a
        /// transition was cut off, the active note is cleared and the lock is released.
        /// </summary>
        protected void OnDisable()
        {
            if (_setSmallNoteActiveOnDisable)
            {
                _smallNote.gameObject.SetActive(true);
                _setSmallNoteActiveOnDisable = false;
            }

            if (_addCustomHideAnimation)
                _hideAnimation.Animator.Rebind();
            
            if (_addCustomShowAnimation)
                _showAnimation.Animator.Rebind();

            if (_isInTransition)
            {
                StopAllCoroutines();
                _isInTransition = false;
            }

            SetToNullActiveNote();
            Lock(false);
        }

        #endregion

        #region pages

        protected void PreparePages()
        {
            // With fewer than two pages the method only warns and leaves the canvases as they are.
            if (_pages == null || _pages.Length < 2)
            {
                Debug.LogWarning($"BigNote pages array is empty or contains only 1 element.", gameObject);
                return;
            }

            _currentPage = 0;

            _pages[0].PageCanvas.alpha = 1;
            _pages[0].PageCanvas.gameObject.SetActive(true);

            for (int i = 1; i < _pages.Length; i++)
            {
                _pages[i].PageCanvas.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Cross-fades from the current page to the next. Callers must ensure a next page exists,
        /// which ChooseActionForNote does.
        /// </summary>
        protected void TurnPages()
        {
            if (_isInTransition)
                return;

            _isInTransition = true;
            Lock(true);

            // Steps still waiting for the page being left are cancelled so they do not fire on the
            // new page.
            if (_pagesStepsRoutine != null)
                StopCoroutine(_pagesStepsRoutine);

            if (!_disablePagesTurnSound)
                StaticInstance<AudioSystem>.Instance.PlaySoundRandomly(StaticInstance<AudioSystem>.Instance.FindClip(CommonSounds.notes_pages_turn));

            // The fade-out callback reads _currentPage when it fires. It is started first with the
            // same duration, and only the fade-in callback increments the index.
            _pages[_currentPage].PageCanvas.DOFade(0, TURN_PAGE_DURATION).SetLink(gameObject, LinkBehaviour.KillOnDisable).OnComplete(() => { _pages[_currentPage].PageCanvas.gameObject.SetActive(false); });

            _pages[_currentPage + 1].PageCanvas.alpha = 0;
            _pages[_currentPage + 1].PageCanvas.gameObject.SetActive(true);
            _pages[_currentPage + 1].PageCanvas.DOFade(1, TURN_PAGE_DURATION).SetLink(gameObject, LinkBehaviour.KillOnDisable).OnComplete(() =>
            {
                _currentPage++;

                if (_pages[_currentPage].StepsOnEachPageOpen != null && _pages[_currentPage].StepsOnEachPageOpen.Count > 0)
                    _pagesStepsRoutine = StartCoroutine(WaitAndExecuteStepsOnEachOpen(_pages[_currentPage].StepsOnEachPageOpen));

                // On arriving at the last page of a convertible note, the back screen switches to
                // the GET cursor, as PrepareForOpening does at once for single pages.
                if (_convertToGetAfterReading && _currentPage == _pages.Length - 1)
                {
                    _backScreenPointerEnterHandler.CursorType = CURSORTYPE.GET;

                    if (TryGetComponent(out GetEventParticles particles))
                        particles.enabled = true;
                }

                _isInTransition = false;
                Lock(false);
            });
        }

        #endregion

        #region adding to inventory

        /// <summary>
        /// Gets the note without a close transition. The removal is saved, the zone listener is
        /// dropped so a later zone close cannot deactivate or reparent the note, and the back
        /// screen is removed. Activating the get action object then takes over.
        /// </summary>
        protected void GetBigNoteToInventory()
        {
            _smallNote.SaveRemovement();

            if (_parentZone != null)
                _parentZone.OnClose.RemoveListener(HandleOperationsAfterClosing);

            if (_noteType != NoteType.OnLocation)
            {
                // An InPlayer note is a child of the shared back screen, so it is moved next to
                // it, one sibling after, to stay visible when RemoveBackscreen hides that screen.
                _interfaceBackScreen.CurrentAddingToInventoryNote = gameObject;
                transform.SetParent(_noteBackScreen.transform.parent);
                transform.SetSiblingIndex(_noteBackScreen.transform.GetSiblingIndex() + 1);
            }

            RemoveBackscreen();
            SetToNullActiveNote();

            _onNoteGetAction.gameObject.SetActive(true);
        }

        #endregion

        #region callbacks

        /// <summary>
        /// Priority is to turn the page if one remains, then get the note if convertible, otherwise
        /// close. For example, a convertible 3-page note turns 0→1, then 1→2, and the third click
        /// gets it. Clicks during a page fade are dropped by TurnPages.
        /// </summary>
        public void ChooseActionForNote()
        {
            if (_isMultipage && _currentPage < _pages.Length - 1)
            {
                TurnPages();
                return;
            }

            if (_convertToGetAfterReading)
            {
                if (!_isMultipage || _currentPage == _pages.Length - 1)
                {
                    GetBigNoteToInventory();
                    return;
                }
            }

            CloseNote();
        }

        #endregion


        #region virtual methods

        /// <summary>
        /// Override point for using a different back screen; Init calls it once.
        /// </summary>
        protected virtual BigNotesBackscreenController GetInterfaceBackScreen()
        {
            return InterfaceController.Instance.NotesBackScreen;
        }

        #endregion


        #region IDebuggable

        /// <summary>
        /// Returns true if the note is convertible, if any contained get event is active and blocks
        /// raycasts, or if any of the four events targets an unfinished "Action"-tagged object.
        /// </summary>
        public bool HasActions()
        {
            if (_convertToGetAfterReading)
                return true;

            if (_containedGetEvents.Find((e) => e.activeSelf && e.GetComponent<CanvasGroup>().blocksRaycasts))
                return true;

            if (DoesHaveUndoneActionsInUnityEvents(new UnityEvent[] { _onPreOpen, _onOpen, _onPreClose, _onClose }, true))
                return true;

            return false;
        }

        /// <summary>
        /// Each persistent target is tested both as an ActionList component (via its GameObject)
        /// and as a plain GameObject, and only "Action"-tagged ones count. When the flag is false,
        /// any tagged target counts; when it is true, only targets PlayerInfo does not report as
        /// done count.
        /// </summary>
        public bool DoesHaveUndoneActionsInUnityEvents(UnityEvent[] eventsToCheck, bool shoulEventCompletionBeChecked)
        {
            foreach (var eve in eventsToCheck)
            {
                for (int i = 0; i < eve.GetPersistentEventCount(); i++)
                {
                    var action = eve.GetPersistentTarget(i) as ActionList;

                    if (action != null && action.gameObject.CompareTag("Action"))
                    {
                        if (!shoulEventCompletionBeChecked || !IsEventDone(action.gameObject))
                            return true;
                    }

                    var eventObj = eve.GetPersistentTarget(i) as GameObject;

                    if (eventObj != null && eventObj.CompareTag("Action"))
                    {
                        if (!shoulEventCompletionBeChecked || !IsEventDone(eventObj))
                            return true;
                    }
                }
            }

            return false;
        }

        protected bool IsEventDone(GameObject eventObj)
        {
            return PlayerInfo.Instance.IsEventDone(eventObj);
        }

        public GameObject GetHint(ref bool isResetHint)
        {
            // Only the first active entry is considered, and it matters only if its CanvasGroup
            // blocks raycasts.
            var firstActiveContainedGetEvent = _containedGetEvents.Find((e) => e.activeSelf);

            if (firstActiveContainedGetEvent != null && firstActiveContainedGetEvent.GetComponent<CanvasGroup>().blocksRaycasts)
            {
                // If the get event is visible in the hierarchy, which it is while the note is
                // open, the hint points at it and resets. Otherwise the hint points at the note so
                // it gets opened first.
                if (firstActiveContainedGetEvent.activeInHierarchy)
                {
                    isResetHint = true;
                    return firstActiveContainedGetEvent;
                }
                else
                {
                    isResetHint = false;
                    return gameObject;
                }
            }

            if (_convertToGetAfterReading)
            {
                // For a convertible note, the hint resets only where a click would get it: a
                // single page, or the last page.
                isResetHint = !_isMultipage || _currentPage == _pages.Length - 1;
                return gameObject;
            }

            // Unlike HasActions, only the close events are checked here.
            if (DoesHaveUndoneActionsInUnityEvents(new UnityEvent[] { _onPreClose, _onClose }, true))
            {
                isResetHint = false;
                return gameObject;
            }

            Debug.LogWarning($"Big note doesn't have available actions!", gameObject);
            isResetHint = false;
            return null;
        }

        #endregion


        /// <summary>
        /// Per-page data for multipage notes: the canvas that is faded, and the steps run each time
        /// the page opens.
        /// </summary>
        [Serializable]
        public class BigUniversalNotePage
        {
            public CanvasGroup PageCanvas;
            public List<ActionStep> StepsOnEachPageOpen;
            public float WaitTimeBeforeBbt = 2;
        }
    }
}
