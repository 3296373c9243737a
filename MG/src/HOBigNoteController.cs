/*
 * Drives the enlarged view of a note that opens out of a small note. OpenNote records the small
 * note as the current opened note and fades in an optional fader. It also builds a back zone
 * behind the note that is handed this controller, and animates the big note root from the small
 * note's position to its saved default, either by scaling and moving it or by playing a configured
 * Animator clip. While the note is open, background clicks turn to the next page, report a miss
 * click or close the note, and notes with arrow buttons swap pages by fading every sprite, image
 * and text on them. CloseNote runs the reverse path, and its end restores the root's position and
 * scale and destroys the back zone; _isInTransition and LockController locks keep open and close
 * from overlapping, while timed BBT requests run as a coroutine hosted on the HOManager instance.
 */
using HOSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sirenix.OdinInspector;

/// <summary>
/// Handles pointer events on the big note itself and is passed to HOBigNoteBackZone components on
/// the fader and the back zone; hint queries from outside are answered through
/// GetHintPositionsForObjects and GetHintActionsForObjects.
/// </summary>
public class HOBigNoteController : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler, IDebuggable
{
    /// <summary>
    /// The small note this big note grows out of and shrinks back into; it supplies the animation
    /// start point, the task flag, the BBT and the parent chain, and ExecuteStepsAfterFirstReading
    /// can swap it for a replacement note.
    /// </summary>
    private HOSmallNoteController _smallNoteController;
    public HOSmallNoteController SmallNoteController
    {
        get => _smallNoteController;
        set => _smallNoteController = value;
    }

    /// <summary>
    /// Set from the start of an open or close animation until its end callback; OpenNote and
    /// CloseNote silently drop any call made while it is true.
    /// </summary>
    private bool _isInTransition;

    /// <summary>
    /// Parent transform of this object, captured again on every OpenNote; the default animations
    /// drive this root rather than this object.
    /// </summary>
    private Transform _bigNoteRoot;
    /// <summary>
    /// Position and scale the root has at open time; they are the open animation's targets and are
    /// written back at the end of the close, because the default close leaves the root at zero
    /// scale on the small note.
    /// </summary>
    private Vector3 _bigNoteDefaultPosition;
    private Vector3 _bigNoteDefaultScale;
    /// <summary>
    /// Created fresh by each OpenNote and destroyed when the close animation ends.
    /// </summary>
    private GameObject _backZone;
    /// <summary>
    /// Used only for non-UI notes, and only when nonzero, as the sorting order of a SpriteRenderer
    /// added to the back zone.
    /// </summary>
    [SerializeField] private int _backZoneCustomOrderInLayer;
    [SerializeField] private GameObject _fader;
    /// <summary>
    /// Peak alpha of the fader sprite; it fades 0 to 0.7 on open and 0.7 to 0 on close.
    /// </summary>
    private float _faderMax = 0.7f;
    /// <summary>
    /// Seconds used for the fader fade, the default open and close animations and as the base delay
    /// of the opening BBT requests.
    /// </summary>
    private float _openNoteTime = 0.5f;
    [SerializeField] private GameObject _leftButton;
    [SerializeField] private GameObject _rightButton;
    public List<Page> PagesList;
    /// <summary>
    /// Index into PagesList of the visible page; reset to 0 on every OpenNote.
    /// </summary>
    private int _currentPageNumber;
    /// <summary>
    /// Seconds for a page cross-fade and for the input lock and refresh that follow a page turn.
    /// </summary>
    private float _timePageSwap = 0.3f;
    public UnityEngine.Events.UnityEvent OnCloseNote;
    /// <summary>
    /// Handle of the pending delayed BBT request, kept so a newer request or a close can stop it.
    /// </summary>
    private Coroutine _curentShowBbtByTimeCoroutine;
    /// <summary>
    /// Custom clips are only used when the matching flag is set and a clip with the configured name
    /// exists in the Animator's controller; otherwise the default scale-and-move animation runs.
    /// </summary>
    [SerializeField] protected bool _addCustomHideAnimation;
    [SerializeField] protected Notes.CustomAnimation _hideAnimation;
    [SerializeField] protected bool _addCustomShowAnimation;
    [SerializeField] protected Notes.CustomAnimation _showAnimation;
    [SerializeField][Tooltip("Use show/hide sounds for non-paper notes: 'read_get_open' and 'read_get_close' sounds from CommonAudioPack")]
    private bool _useNotPaperNoteGetSounds = false;

    /// <summary>
    /// Background clicks drive a page-by-page read. Example with three pages and no arrow buttons:
    /// the first two clicks show pages 1 and 2, and the third closes the note unless the small note
    /// reports HO tasks, in which case it only reports a miss click. With both arrow buttons
    /// assigned, clicks only ever report a miss click.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (PagesList != null && PagesList.Count > 0)
        {
            if (_leftButton != null && _rightButton != null)
            {
                // если листают через кнопки, то это заметка-просмотрщик, не закрывает клик в фоне
                HOSystem.HOMissClickManager.OnHOMissClick();
            }
            else
            {
                // иначе это биг-заметка..
                if (_currentPageNumber < PagesList.Count - 1)
                {
                    // ..которая листает по клику в фоне пока листы не закончатся..
                    _currentPageNumber++;

                    // The page's BBT waits for the cross-fade plus the page's own delay, e.g. 0.3
                    // + 2 = 2.3 seconds with default values.
                    AudioSystem.Instance.PlaySoundRandomly(AudioSystem.Instance.FindClip(CommonSounds.notes_pages_turn));
                    ShowBbtByTime(PagesList[_currentPageNumber].Bbt, _timePageSwap + PagesList[_currentPageNumber].BbtDelayTime);
                    // Every page is passed, so the old page fades out while the new one fades in
                    // over the same _timePageSwap.
                    for (int page = 0; page < PagesList.Count; page++)
                    {
                        ActivatePage(page, page == _currentPageNumber);
                    }
                    // Inputs and task indication are refreshed only after the swap, when the page
                    // objects have reached their final active state.
                    ProgramAnimationsManager.StartTimer(_timePageSwap, () =>
                    {
                        HOManager.UpdateInputs();
                        HOManager.UpdateLockedTaskIndication();
                    });
                }
                else
                {
                    // ..и закрывается если листы закончились
                    if (_smallNoteController.BigNoteContainsHOTasks == false)
                    {
                        CloseNote();
                    }
                    else if (_smallNoteController.BigNoteContainsHOTasks == true)
                    {
                        HOSystem.HOMissClickManager.OnHOMissClick();
                    }
                };
            } 
        }
        else
        {
            // A note without pages behaves like one on its last page.
            if (_smallNoteController.BigNoteContainsHOTasks == false)
            {
                CloseNote();
            }
            else if (_smallNoteController.BigNoteContainsHOTasks == true)
            {
                //..но не закрывается если наведён на заметку с тасками
                HOSystem.HOMissClickManager.OnHOMissClick();
            }
        }
    }

    /// <summary>
    /// The cursor mirrors what a click would do: a finger wherever a click turns a page or closes
    /// the note, the default cursor where it would only report a miss click.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        //очень дурные проверки, которые ничего не гарантируют, но на данный момент помогают моделировать аско мышки
        if (PagesList != null && PagesList.Count > 0)
        {
            if (_leftButton != null && _rightButton != null)
            {
                CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);
            }
            else if (_currentPageNumber < PagesList.Count - 1)
            {
                CursorManager.Instance.ShowCursor(CURSORTYPE.FINGER);
            }
            else if (_smallNoteController.BigNoteContainsHOTasks == false)
            {
                CursorManager.Instance.ShowCursor(CURSORTYPE.FINGER);
            }
            else
            {
                CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);
            }
        }
        else
        {
            if (_smallNoteController.BigNoteContainsHOTasks == false)
            {
                CursorManager.Instance.ShowCursor(CURSORTYPE.FINGER);
            }
            else
            {
                CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);
            }
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);
    }

    public void OnDisable()
    {
        // Passing null to ShowBbtByTime stops a pending BBT coroutine without starting a new one;
        // the guard is needed because that coroutine lives on HOManager.Instance.
        if (HOManager.Instance != null)
        {
            ShowBbtByTime(null, 0);
        }
    }

    // ========== Logic ==========

    public void OpenNote(bool isWithChangeFader = true)
    {
        // Calls made while an open or close animation runs are ignored entirely.
        if (!_isInTransition)
        {
            if (_fader != null)
            {
                // The fader's back-zone component is pointed at this controller even when the
                // fader is not faded in below.
                HOBigNoteBackZone fdrBackZone = _fader.GetComponent<HOBigNoteBackZone>();
                if (fdrBackZone != null)
                {
                    fdrBackZone.HOBigNoteController = this;
                }
            }
            // Passing false leaves the fader's active state and alpha untouched.
            if (_fader != null && isWithChangeFader == true)
            {
                _fader.SetActive(true);
                ProgramAnimationsManager.AnimateSpriteAlpha(
                    _fader.GetComponent<SpriteRenderer>(),
                    0,
                    _faderMax,
                    _openNoteTime);
            }
            HOManager.CurrentOpenedNote = _smallNoteController;

            // The root's current position and scale become the animation targets, so the root must
            // be at rest here; the end of the previous close puts it back to those values.
            _bigNoteRoot = transform.parent;
            _bigNoteDefaultPosition = _bigNoteRoot.position;
            _bigNoteDefaultScale = _bigNoteRoot.localScale;

            // Page 0 is shown without a fade (isWithAnimations false), so no page lock is taken,
            // and its BBT waits for the open time plus the page delay, e.g. 0.5 + 2 = 2.5 seconds.
            _currentPageNumber = 0;
            InitPages();
            if (PagesList != null && PagesList.Count > 0)
            {
                for (int page = 0; page < PagesList.Count; page++)
                {
                    ActivatePage(page, page == _currentPageNumber, false);
                }
                ShowBbtByTime(PagesList[_currentPageNumber].Bbt, _openNoteTime + PagesList[_currentPageNumber].BbtDelayTime);
            }

            // The back zone is a child of the root placed first among its siblings and 0.1 behind
            // the root's local origin.
            _backZone = new GameObject();
            _backZone.transform.SetParent(_bigNoteRoot);
            _backZone.transform.localPosition = new Vector3(0, 0, 0.1f);
            _backZone.transform.localRotation = Quaternion.Euler(0, 0, 0);
            _backZone.transform.localScale = new Vector3(1, 1, 1);
            _backZone.transform.SetAsFirstSibling();
            // A RectTransform on the root marks a UI note; otherwise the note is treated as a
            // sprite-based scene object.
            bool isUIbigNote = _bigNoteRoot.GetComponent<RectTransform>() != null;
            if (isUIbigNote == false)
            {
                BoxCollider2D PuzzleCol2D = _backZone.AddComponent<BoxCollider2D>();
                // A 5000 by 5000 collider catches clicks almost anywhere around a sprite-based
                // note.
                PuzzleCol2D.size = new Vector2(5000, 5000);
                if (_backZoneCustomOrderInLayer != 0)
                {
                    _backZone.AddComponent<SpriteRenderer>().sortingOrder = _backZoneCustomOrderInLayer;
                }
            }
            else
            {
                // A fully transparent Image is invisible but still counts as a raycast target
                // under Unity's default settings, so it catches clicks around a UI note.
                Image bgImage = _backZone.AddComponent<Image>();
                bgImage.color = new Color(0, 0, 0, 0);
                // Adding the Image gives the object a RectTransform, which is sized here to 2000
                // by 1500.
                RectTransform backRT = _backZone.GetComponent<RectTransform>();
                if (backRT != null)
                {
                    backRT.sizeDelta = new Vector2(2000, 1500);
                }
            }
            HOBigNoteBackZone bgBackZone = _backZone.AddComponent<HOBigNoteBackZone>();
            bgBackZone.HOBigNoteController = this;

            PlayOpenNoteAnimation();

            // This call always stops the page BBT coroutine started above, and starts a new
            // request only when the small note's BbtName is non-empty.
            ShowBbtByTime(_smallNoteController.BbtName, _openNoteTime + _smallNoteController.BbtDelayTime);
        } 
    }
    /// <summary>
    /// Locks input and marks the transition until animEnd runs. If either note has a custom open
    /// clip, the small note's animation finishes before the big root is activated and animated;
    /// otherwise both start in the same frame and the big note's animation alone decides when
    /// animEnd fires.
    /// </summary>
    private void PlayOpenNoteAnimation()
    {
        LockController.Instance.Lock(this);
        _isInTransition = true;

        Action animEnd = () =>
        {
            LockController.Instance.UnLock(this);
            _isInTransition = false;
            // Runs after the note is fully open, and may replace _smallNoteController before the
            // inputs are refreshed.
            ExecuteStepsAfterFirstReading();
            HOManager.UpdateInputs();
            HOManager.UpdateLockedTaskIndication();
        };

        if (_smallNoteController.IsOpenAnimationCustom() || IsOpenAnimationCustom())
        {
            _smallNoteController.PlayOpenAnimation(_openNoteTime, () =>
            {
                _bigNoteRoot.gameObject.SetActive(true);
                CheckLocalization();
                PlayOpenAnimation(_openNoteTime, animEnd);
            });
        }
        else
        {
            _smallNoteController.PlayOpenAnimation(_openNoteTime, null);
            _bigNoteRoot.gameObject.SetActive(true);
            CheckLocalization();
            PlayOpenAnimation(_openNoteTime, animEnd);
        }
    }
    /// <summary>
    /// The custom path plays the clip from its start on the default layer and fires functionEnd
    /// after the clip's length via a timer. The default path scales the root from (0,0,1) to its
    /// default scale while moving it from the small note's x and y (keeping the root's own z) to
    /// its default position, with functionEnd attached to the move.
    /// </summary>
    public void PlayOpenAnimation(float defaultAnimTime, Action functionEnd)
    {
        Action animEnd = () =>
        {
            functionEnd?.Invoke();
        };
        AnimationClip showClip = null; 
        if (_addCustomShowAnimation)
        {
            // The clip is looked up by name among the controller's clips; a missing name logs a
            // warning and falls through to the default animation.
            showClip = Array.Find(_showAnimation.Animator.runtimeAnimatorController.animationClips, c => c.name == _showAnimation.Clip);
            if (showClip == null)
            {
                Log.Warning(Log.LogType.TechDesign, $"Animation clip {_showAnimation.Clip} not found!", this);
            }
        }
        if (_addCustomShowAnimation && showClip != null)
        {
            float animationLength = showClip.length;
            _showAnimation.Animator.Play(_showAnimation.Clip, -1, 0f);
            ProgramAnimationsManager.StartTimer(animationLength, animEnd);
            if (_showAnimation.Sound != null)
            {
                AudioSystem.Instance.PlayEffectSound(_showAnimation.Sound);
            } 
            else
            {
                AudioSystem.Instance.PlayEffectSound(CommonSounds.paperzoom);
            }
        }
        else
        {
            var startPos = new Vector3(_smallNoteController.transform.position.x, _smallNoteController.transform.position.y, _bigNoteRoot.position.z);

            ProgramAnimationsManager.AnimateLocalScale(
                _bigNoteRoot,
                new Vector3(0, 0, 1),
                _bigNoteDefaultScale,
                defaultAnimTime);

            ProgramAnimationsManager.AnimatePosition(
                _bigNoteRoot,
                startPos,
                _bigNoteDefaultPosition,
                defaultAnimTime,
                animEnd);

            // The default path picks the non-paper sound when _useNotPaperNoteGetSounds is set and
            // the paper zoom sound otherwise.
            AudioSystem.Instance.PlayEffectSound(_useNotPaperNoteGetSounds ? CommonSounds.read_get_open : CommonSounds.paperzoom);
        }
    }
    /// <summary>
    /// Same clip lookup as PlayOpenAnimation without the warning; true only when the flag is set
    /// and the named clip exists.
    /// </summary>
    public bool IsOpenAnimationCustom()
    {
        AnimationClip checkClip;
        if (_addCustomShowAnimation)
        {
            checkClip = Array.Find(_showAnimation.Animator.runtimeAnimatorController.animationClips, c => c.name == _showAnimation.Clip);
            if (checkClip != null)
            {
                return true;
            }
        }       
        return false;
    }

    public void CloseNote()
    {
        // Closes just this note, with no callback and without clearing every opened note.
        CloseNote(null, false);
    }
    /// <summary>
    /// With isCloseAllNotes true the current opened note is cleared outright; otherwise a parent
    /// note is reopened with its fader left alone, or, when there is none, the current note is
    /// cleared only if it is this one. The fader fades out only if no note is current after that
    /// step.
    /// </summary>
    public void CloseNote(Action functionEnd = null, bool isCloseAllNotes = false)
    {
        if (!_isInTransition)
        {
            HOSmallNoteController parentNote = _smallNoteController.GetParentNote();
            if (isCloseAllNotes == true)
            {
                HOSystem.HOManager.CurrentOpenedNote = null;
            }
            else if (parentNote != null)
            {
                parentNote.OpenNote(false);
            }
            else if (HOSystem.HOManager.CurrentOpenedNote == _smallNoteController)
            {
                HOSystem.HOManager.CurrentOpenedNote = null;
            }

            // Stops any pending BBT request so it cannot appear after the note has closed.
            ShowBbtByTime(null, 0);
            if (_fader != null && HOSystem.HOManager.CurrentOpenedNote == null)
            {
                ProgramAnimationsManager.AnimateSpriteAlpha(
                    _fader.GetComponent<SpriteRenderer>(),
                    _faderMax,
                    0,
                    _openNoteTime,
                    () =>
                    {
                        // The fader is deactivated only after its alpha reaches 0, so the fade-out
                        // stays visible.
                        _fader.SetActive(false);
                    });
            }

            PlayCloseNoteAnimation(functionEnd);
        } 
    }
    /// <summary>
    /// Mirrors the open sequence: with a custom open clip on either note, the big note closes first
    /// and the small note's close then fires animEnd; otherwise both start together and the big
    /// note's close fires animEnd.
    /// </summary>
    private void PlayCloseNoteAnimation(Action functionEnd)
    {
        LockController.Instance.Lock(this);
        _isInTransition = true;

        Action animEnd = () =>
        {
            _isInTransition = false;
            LockController.Instance.UnLock(this);
            // OnCloseNote listeners run before functionEnd, and both run before the back zone is
            // destroyed and the root is restored.
            OnCloseNote.Invoke();
            if (functionEnd != null)
            {
                functionEnd.Invoke();
            }       
            Destroy(_backZone);
            // By now the root has been deactivated by PlayCloseAnimation, so restoring its default
            // position and scale is not visible and prepares the next OpenNote.
            _bigNoteRoot.transform.position = _bigNoteDefaultPosition;
            _bigNoteRoot.transform.localScale = _bigNoteDefaultScale;
            HOManager.UpdateInputs();
            HOManager.UpdateLockedTaskIndication();
        };

        if (_smallNoteController.IsOpenAnimationCustom() || IsOpenAnimationCustom())
        {
            PlayCloseAnimation(_openNoteTime, () =>
            {
                _smallNoteController.PlayCloseAnimation(_openNoteTime, animEnd);
            });
        }
        else
        {
            PlayCloseAnimation(_openNoteTime, animEnd);
            _smallNoteController.PlayCloseAnimation(_openNoteTime, null);
        }
    }
    /// <summary>
    /// The root is deactivated before functionEnd runs on both paths. The default path shrinks the
    /// root to (0,0,1) while moving it from its default position to the small note's x and y.
    /// </summary>
    public void PlayCloseAnimation(float defaultAnimTime, Action functionEnd)
    {
        Action animEnd = () =>
        {
            _bigNoteRoot.gameObject.SetActive(false);
            functionEnd?.Invoke();
        };
        AnimationClip hideClip = null; 
        if (_addCustomHideAnimation)
        {
            // A hide clip name that is not found logs a warning and the default shrink animation
            // is used instead.
            hideClip = Array.Find(_hideAnimation.Animator.runtimeAnimatorController.animationClips, c => c.name == _hideAnimation.Clip);
            if (hideClip == null)
            {
                Log.Warning(Log.LogType.TechDesign, $"Animation clip {_hideAnimation.Clip} not found!", this);
            }
        }
        if (_addCustomHideAnimation && hideClip != null)
        {
            float animationLength = hideClip.length;
            _hideAnimation.Animator.Play(_hideAnimation.Clip, -1, 0f);
            ProgramAnimationsManager.StartTimer(animationLength, animEnd);
            if (_hideAnimation.Sound != null)
            {
                AudioSystem.Instance.PlayEffectSound(_hideAnimation.Sound);
            }
            else
            {
                AudioSystem.Instance.PlayEffectSound(_useNotPaperNoteGetSounds ? CommonSounds.read_get_close : CommonSounds.paperzoomout);
            }
        }
        else
        {

            var endPos = new Vector3(_smallNoteController.transform.position.x, _smallNoteController.transform.position.y, _bigNoteRoot.position.z);

            ProgramAnimationsManager.AnimateLocalScale(
                _bigNoteRoot,
                _bigNoteDefaultScale,
                new Vector3(0, 0, 1),
                defaultAnimTime);

            ProgramAnimationsManager.AnimatePosition(
                _bigNoteRoot,
                _bigNoteDefaultPosition,
                endPos,
                defaultAnimTime,
                animEnd);

            AudioSystem.Instance.PlayEffectSound(_useNotPaperNoteGetSounds ? CommonSounds.read_get_close : CommonSounds.paperzoomout);
        }
    }
    /// <summary>
    /// Same lookup as PlayCloseAnimation without the warning; true only when the hide flag is set
    /// and the named clip exists.
    /// </summary>
    public bool IsCloseAnimationCustom()
    {
        AnimationClip checkClip;
        if (_addCustomHideAnimation)
        {
            checkClip = Array.Find(_hideAnimation.Animator.runtimeAnimatorController.animationClips, c => c.name == _hideAnimation.Clip);
            if (checkClip != null)
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Checks only direct children of this object; each child with a TextMeshProUGUI but no
    /// LocalizeStringEvent, or with an empty StringReference, logs a warning. Nothing is changed.
    /// </summary>
    private void CheckLocalization()
    {
        foreach (Transform tr in this.transform)
        {
            var childText = tr.gameObject.GetComponent<UnityEngine.Localization.Components.LocalizeStringEvent>();
            if (tr.gameObject.GetComponent<TMPro.TextMeshProUGUI>())
            {
                if (!childText || childText.StringReference.IsEmpty)
                {
                    UnityEngine.Debug.LogWarning("LocalizationError: Go big_note -> note_text -> LocalizeStringEvent component -> StringReference");
                    continue;
                }
            }
        }
    }

    /// <summary>
    /// Runs the small note's OnReadNoteEvent steps when the note finishes opening; without that
    /// component nothing happens.
    /// </summary>
    private void ExecuteStepsAfterFirstReading()
    {
        OnReadNoteEvent readNote = _smallNoteController.GetComponent<OnReadNoteEvent>();
        if (readNote != null)
        {
            // The event named after the small note's GameObject is marked done only when no step
            // has the SAVEACTION type.
            readNote.ExecuteActionSteps();
            // фикс сохранения тасок так как в неё записывается конец таски как сохрана записки, 
            //сделано откатом для сохранения работы с кнопкой заметки
            if (readNote.ActionSteps.Find(step => step.Steptype == STEPTYPE.SAVEACTION) == null)
                PlayerInfo.Instance.SetEventDone(_smallNoteController.name);
            GameObject replaceSmallNote = readNote.ReplaceSmallNoteAfterFirstRead;
            if (replaceSmallNote != null)
            {
                // The replacement controller is read before ReplaceSmallNote runs.
                HOSmallNoteController replaceSmallNoteController = replaceSmallNote.GetComponent<HOSmallNoteController>();
                readNote.ReplaceSmallNote();
                // The current opened note and this controller's own reference are redirected to
                // the replacement, so the later close animates toward the new small note.
                if (HOSystem.HOManager.CurrentOpenedNote == _smallNoteController)
                {
                    HOSystem.HOManager.CurrentOpenedNote = replaceSmallNoteController;
                }
                _smallNoteController = replaceSmallNoteController;
            }
        }
    }

    // ========== Pages ==========
    [Serializable]
    public class Page
    {
        /// <summary>
        /// Top-level objects shown together as one page; their count must not change after the
        /// first InitPages, since the default arrays below are indexed in step with it.
        /// </summary>
        public List<GameObject> GameObjectsOnPage;
        /// <summary>
        /// Filled by every InitPages with each Transform under the page objects, the objects
        /// themselves included; hint lookups search this list.
        /// </summary>
        [NonSerialized] public List<Transform> TransformsOnPage;
        /// <summary>
        /// Not serialized, so null until the first InitPages; the values captured then are kept for
        /// all later openings.
        /// </summary>
        [NonSerialized] public Vector3[] GameObjectsOnPageDefaultLocalScale;
        [NonSerialized] public Vector3[] GameObjectsOnPageDefaultLocalPosition;

        /// <summary>
        /// BBT requested when this page becomes visible; null or empty requests none.
        /// </summary>
        public string Bbt;
        /// <summary>
        /// Seconds added to the open or swap time before this page's BBT is requested.
        /// </summary>
        public float BbtDelayTime = 2f;


    }

    /// <summary>
    /// Default scales and positions are captured only while their arrays are null, which is the
    /// first opening; the transform lists are rebuilt on every opening.
    /// </summary>
    private void InitPages()
    {
        for (int page = 0; page < PagesList.Count; page++)
        {
            if (PagesList[page].GameObjectsOnPageDefaultLocalScale == null)
            {
                PagesList[page].GameObjectsOnPageDefaultLocalScale = new Vector3[PagesList[page].GameObjectsOnPage.Count];
                for (int go = 0; go < PagesList[page].GameObjectsOnPage.Count; go++)
                {
                    PagesList[page].GameObjectsOnPageDefaultLocalScale[go] = PagesList[page].GameObjectsOnPage[go].transform.localScale;
                }
            }
            if (PagesList[page].GameObjectsOnPageDefaultLocalPosition == null)
            {
                PagesList[page].GameObjectsOnPageDefaultLocalPosition = new Vector3[PagesList[page].GameObjectsOnPage.Count];
                for (int go = 0; go < PagesList[page].GameObjectsOnPage.Count; go++)
                {
                    PagesList[page].GameObjectsOnPageDefaultLocalPosition[go] = PagesList[page].GameObjectsOnPage[go].transform.localPosition;
                }
            }
            PagesList[page].TransformsOnPage = new List<Transform>();
            for (int go = 0; go < PagesList[page].GameObjectsOnPage.Count; go++)
            {
                PagesList[page].TransformsOnPage.AddRange(PagesList[page].GameObjectsOnPage[go].GetComponentsInChildren<Transform>());
            }
        }
        // A click component with its listener is added only to a button that lacks one, so
        // reopening the note does not stack listeners.
        if (_leftButton != null && _rightButton != null)
        {
            if (_leftButton.GetComponent<OnClickExecuteUnityEvent>() == null)
            {
                _leftButton.AddComponent<OnClickExecuteUnityEvent>().ExecutedUnityEvent.AddListener(() => SwitchPageButtonClick(false));
            }
            if (_rightButton.GetComponent<OnClickExecuteUnityEvent>() == null)
            {
                _rightButton.AddComponent<OnClickExecuteUnityEvent>().ExecutedUnityEvent.AddListener(() => SwitchPageButtonClick(true));
            }
        }
        UpdateArrowsButtonsActive();
    }

    /// <summary>
    /// Example with three pages: on page 0 only the right arrow shows, on page 1 both show, on page
    /// 2 only the left. With a single page both are hidden.
    /// </summary>
    private void UpdateArrowsButtonsActive()
    {
        if (_leftButton != null && _rightButton != null)
        {
            _leftButton.SetActive(_currentPageNumber != 0);
            _rightButton.SetActive(_currentPageNumber != (PagesList.Count - 1));
        }
    }

    private void SwitchPageButtonClick(bool isIncrease)
    {
        // Presses past the first or last page are ignored; e.g. on page 2 of three pages the right
        // arrow does nothing.
        if ((_currentPageNumber == 0 && !isIncrease) || (_currentPageNumber == (PagesList.Count - 1) && isIncrease))
        {
            return;
        }
        _currentPageNumber += (isIncrease ? 1 : -1);
        AudioSystem.Instance.PlaySoundRandomly(AudioSystem.Instance.FindClip(CommonSounds.notes_pages_turn));
        ShowBbtByTime(PagesList[_currentPageNumber].Bbt, _timePageSwap + PagesList[_currentPageNumber].BbtDelayTime);
            for (int page = 0; page < PagesList.Count; page++)
        {
            ActivatePage(page, page == _currentPageNumber);
        }
        ProgramAnimationsManager.StartTimer(_timePageSwap, () =>
        {
            HOManager.UpdateInputs();
            HOManager.UpdateLockedTaskIndication();
        });
        UpdateArrowsButtonsActive();
    }

    /// <summary>
    /// With animations, input is locked for the swap time and every sprite, image and TMP text
    /// under each page object fades from its current alpha to 1 or 0. The objects stay active at
    /// their default transforms during the fade so a fade-out is visible, and the final state is
    /// applied when the timer ends. Without animations that final state is applied at once.
    /// </summary>
    private void ActivatePage(int pageNumber, bool isActive, bool isWithAnimations = true)
    {
        if (isWithAnimations == true) // Если скрыто без анимаций бигНота, то кнопки листания не должны быть залочены после того, как открывают бигНоту с анимациями
        {
            LockController.Instance.Lock(this);
            ProgramAnimationsManager.StartTimer(_timePageSwap, () =>
            {
                LockController.Instance.UnLock(this);
            });
        }
        for (int go = 0; go < PagesList[pageNumber].GameObjectsOnPage.Count; go++)
        {
            GameObject gameObj = PagesList[pageNumber].GameObjectsOnPage[go];
            // Indexed by the same position as the object, which relies on the arrays built by
            // InitPages.
            Vector3 goDefaultLocalScale = PagesList[pageNumber].GameObjectsOnPageDefaultLocalScale[go];
            Vector3 goDefaultLocalPosition = PagesList[pageNumber].GameObjectsOnPageDefaultLocalPosition[go];

            SpriteRenderer[] sprites = gameObj.GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer sprRender in sprites)
            {
                if (isWithAnimations == true)
                {
                    ProgramAnimationsManager.AnimateSpriteAlpha(
                        sprRender,
                        sprRender.color.a,
                        isActive? 1: 0,
                        _timePageSwap);
                }
                else
                {
                    Color newColor = sprRender.color;
                    newColor.a = (isActive ? 1 : 0);
                    sprRender.color = newColor;
                }
            }
            Image[] images = gameObj.GetComponentsInChildren<Image>();
            foreach (Image image in images)
            {
                if (isWithAnimations == true)
                {
                    ProgramAnimationsManager.AnimateImageAlpha(
                        image,
                        image.color.a,
                        isActive ? 1 : 0,
                        _timePageSwap);
                }
                else
                {
                    Color newColor = image.color;
                    newColor.a = (isActive ? 1 : 0);
                    image.color = newColor;
                }
            }
            TMPro.TextMeshProUGUI[] texts = gameObj.GetComponentsInChildren<TMPro.TextMeshProUGUI>();
            foreach (TMPro.TextMeshProUGUI text in texts)
            {
                if (isWithAnimations == true)
                {
                    ProgramAnimationsManager.AnimateTextAlpha(
                        text,
                        text.color.a,
                        isActive ? 1 : 0,
                        _timePageSwap);
                }
                else
                {
                    Color newColor = text.color;
                    newColor.a = (isActive ? 1 : 0);
                    text.color = newColor;
                }
            }

            if (isWithAnimations == true)
            {
                // Activated at its defaults even when the page is being hidden, so its fade-out
                // can play before it is switched off.
                gameObj.SetActive(true);
                gameObj.transform.localScale = goDefaultLocalScale;
                gameObj.transform.localPosition = goDefaultLocalPosition;
                ProgramAnimationsManager.StartTimer(_timePageSwap, () =>
                {
                    gameObj.SetActive(isActive);
                    // Hidden objects end at zero scale, so they neither show nor take clicks.
                    gameObj.transform.localScale = (isActive ? goDefaultLocalScale : Vector3.zero);

                    if (_leftButton != null && _rightButton != null)
                    {
                        // _currentPageNumber is read when the timer ends, so pages are parked
                        // relative to the page shown at that moment: earlier pages at the left
                        // arrow's position, later ones at the right arrow's.
                        if (pageNumber < _currentPageNumber)
                        {
                            gameObj.transform.position = _leftButton.transform.position;
                        }
                        else if (pageNumber > _currentPageNumber)
                        {
                            gameObj.transform.position = _rightButton.transform.position;
                        }
                        else
                        {
                            gameObj.transform.localPosition = goDefaultLocalPosition;
                        }
                    }
                    else
                    {
                        // Without arrows, hidden page objects are parked at the local origin.
                        gameObj.transform.localPosition = (isActive ? goDefaultLocalPosition : Vector3.zero);
                    }
                });
            } 
            else
            {
                gameObj.SetActive(isActive);
                gameObj.transform.localScale = (isActive ? goDefaultLocalScale : Vector3.zero);
                if (_leftButton != null && _rightButton != null)
                {
                    if (pageNumber < _currentPageNumber)
                    {
                        gameObj.transform.position = _leftButton.transform.position;
                    }
                    else if (pageNumber > _currentPageNumber)
                    {
                        gameObj.transform.position = _rightButton.transform.position;
                    }
                    else
                    {
                        gameObj.transform.localPosition = goDefaultLocalPosition;
                    }
                }
                else
                {
                    gameObj.transform.localPosition = (isActive ? goDefaultLocalPosition : Vector3.zero);
                }
            }
        }
    }

    // ========== BBT ==========
    public void ShowBbtByTime(String bbt, float time)
    {
        if (_curentShowBbtByTimeCoroutine != null)
        {
            HOManager.Instance.StopCoroutine(_curentShowBbtByTimeCoroutine);
        }
        if (bbt != null && bbt != "")
        {
            _curentShowBbtByTimeCoroutine = HOManager.Instance.StartCoroutine(StartTimerCoroutine(time, () =>
            {
                if (InterfaceController.Instance != null)
                {
                    InterfaceController.Instance.ShowBbtRequest(bbt, null, false);
                }
            }));
        }
    }

    /// <summary>
    /// Counts down by each frame's delta time and invokes functionEnd once the time is used up; a
    /// time of zero or less invokes it during StartCoroutine, before the first yield.
    /// </summary>
    private IEnumerator StartTimerCoroutine(float time, Action functionEnd)
    {
        while (time > 0)
        {
            time -= Time.deltaTime;
            yield return null;
        }
        functionEnd?.Invoke();
    }

    // ========== Hint ==========

    public List<List<GameObject>> GetHintPositionsForObjects(List<GameObject> findObjects)
    {
        List<List<GameObject>> returnList = new List<List<GameObject>>();
        if (PagesList != null && PagesList.Count > 1 && _leftButton != null && _rightButton != null)
        {
            // нужно проходить по всем страницам и смотреть содержит ли какая-то/какие-то из них (кроме _currentPageNumber) по объекту из findObjects - если да, выдавать соответствующую кнопку для подсказки/призыва в функцию IHOActable.GetHintPositionsForObjects
            bool[] foundObjectsForTheBtnClick = new bool[PagesList.Count];
            for (int pageN = 0; pageN < PagesList.Count; pageN++)
            {
                if (pageN != _currentPageNumber && IsPageHasAnyOfObject(PagesList[pageN], findObjects))
                {
                    foundObjectsForTheBtnClick[pageN] = true;
                }
                else
                {
                    foundObjectsForTheBtnClick[pageN] = false;
                }
            }
            
            // если есть объекты в предыдущих страницах, то добавляется левая кнопка
            bool foundObjectsForTheBtnClickLeft = false;
            for (int ppN = 0; ppN < _currentPageNumber; ppN++)
            {
                if (foundObjectsForTheBtnClick[ppN])
                {
                    foundObjectsForTheBtnClickLeft = true;
                    break;
                }
            }
            if (foundObjectsForTheBtnClickLeft)
            {
                List<GameObject> arrowButtonGoList = new List<GameObject>();
                arrowButtonGoList.Add(_leftButton);
                returnList.Add(arrowButtonGoList);
            }
            
            // если есть объекты в следующих страницах, то добавляется правая кнопка
            bool foundObjectsForTheBtnClickRight = false;
            for (int spN = _currentPageNumber + 1; spN < PagesList.Count; spN++)
            {
                if (foundObjectsForTheBtnClick[spN])
                {
                    foundObjectsForTheBtnClickRight = true;
                    break;
                }
            }
            if (foundObjectsForTheBtnClickRight)
            {
                List<GameObject> arrowButtonGoList = new List<GameObject>();
                arrowButtonGoList.Add(_rightButton);
                returnList.Add(arrowButtonGoList);
            }
        }
        else
        {
            List<GameObject> universalAction = new List<GameObject>();
            universalAction.Add(gameObject);
            returnList.Add(universalAction);
        }
        return returnList;
    }

    /// <summary>
    /// Wraps each position group from GetHintPositionsForObjects in its own hint action with
    /// IsResetHint false, keeping the same order.
    /// </summary>
    public List<UniversalHOHintAction> GetHintActionsForObjects(List<GameObject> findObjects)
    {
        List<UniversalHOHintAction> returnList = new List<UniversalHOHintAction>();
        List<List<GameObject>> positionsForHint = GetHintPositionsForObjects(findObjects);
        for (int posN = 0; posN < positionsForHint.Count; posN++)
        {
            UniversalHOHintAction action = new UniversalHOHintAction();
            action.GameObjectsForHint = positionsForHint[posN];
            action.IsResetHint = false;
            returnList.Add(action);
        }
        return returnList;
    }
    
    /// <summary>
    /// Compares transforms, so a target nested anywhere under a page object counts as on that page.
    /// Reads TransformsOnPage, which InitPages fills when the note is opened.
    /// </summary>
    public bool IsPageHasAnyOfObject(Page page, List<GameObject> gameObjects)
    {
        List<Transform> transformOnPage = page.TransformsOnPage;
        bool isObjectInPageFound = false;
        for (int transformN = 0; transformN < transformOnPage.Count; transformN++)
        {
            for (int goN = 0; goN < gameObjects.Count; goN++)
            {
                if (transformOnPage[transformN] == gameObjects[goN].transform)
                {
                    isObjectInPageFound = true;
                    break;
                }
            }
            if (isObjectInPageFound)
            {
                break;
            }
        }
        return isObjectInPageFound;
    }
}
