/*
 * A tutorial overlay that, on Awake, resolves its targets through the canvas handlers and builds
 * one mask and one arrow per target under _back. Show fades the overlay in or out. Accept hides
 * the overlay and records it as read, while Skip and Special hide it and set the canvas-wide skip
 * flags. When tutorials are off in the game mode options, it is marked read and done at once and
 * builds nothing. A completed hide runs the stored callback and raises OnDone with the object's
 * name. TutorialHandler is the base for the target resolvers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using DG.Tweening;

public class TutorialController : UIController, IPointerDownHandler
{
    /// <summary>
    /// IsSpecial exempts the tutorial from the "only special" skip; only SkipAll still covers it.
    /// </summary>
    public bool IsSpecial;
    /// <summary>
    /// Makes the fade use unscaled time, so it still progresses when the time scale is zero.
    /// </summary>
    public bool IgnorePause;
    [SerializeField] protected List<TutorialTarget> _targets;
    [SerializeField] protected Transform _back;

    public List<TutorialTarget> Targets { get => _targets; set => _targets = value; }
    public List<TutorialArrowController> Arrows { get => _arrows; set => _arrows = value; }
    public List<MaskClickHandler> Masks { get => _masks; set => _masks = value; }

    protected List<TutorialArrowController> _arrows = new();
    protected List<MaskClickHandler> _masks = new();
    /// <summary>
    /// _objectToShow, _masks and _arrows stay index-aligned, so entry i of each belongs to the same
    /// target.
    /// </summary>
    protected List<GameObject> _objectToShow = new();
    protected string _tutorialName;
    protected CanvasGroup _alpha;
    #region FlowStuff?
    protected Action _onComplete;

    public event Action<string> OnDone;

    protected bool _isDone;

    public bool IsDone => _isDone;
    #endregion
    #region PointerDown
    public void OnPointerDown(PointerEventData eventData)
    {
        Accept();
    }

    /// <summary>
    /// Mark as done and go to another tutorial
    /// </summary>
    public void Accept()
    {
        Hide();
        InterfaceController.Instance.Tutorials.MarkAsRead(this);
    }

    public void Skip()
    {
        Hide();

        InterfaceController.Instance.Tutorials.SkipAll();
    }

    public void Special()
    {
        Hide();

        InterfaceController.Instance.Tutorials.OnlySpecial();
    }
    #endregion
    public void Initialize()
    {
        _alpha = gameObject.GetComponent<CanvasGroup>();
        _tutorialName = gameObject.name;
        // With tutorials turned off, the tutorial is finished right away and PrepareTargets is
        // skipped, which leaves all three lists empty.
        if (!Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.TUTORIAL])
        {
            InterfaceController.Instance.Tutorials.MarkAsRead(this);
            SetTutorialDone();
            return;
        }
        PrepareTargets();
    }

    public void SetTutorialDone()
    {
        _isDone = true;
        OnDone?.Invoke(_tutorialName);
    }

    private void Awake()
    {
        Initialize();
    }

    protected void PrepareTargets()
    {
        TutorialHandler tutH;// Handle for object tuto
        foreach (var target in Targets)
        {
            // The first handler registered for the target's type supplies its objects; a type with
            // no handler adds nothing.
            tutH = InterfaceController.Instance.Tutorials.Handlers.Find(x => x.Type == target.Type);
            if (tutH != null)
            {
                _objectToShow.AddRange(tutH.AddTarget(target));
            }
        }
        var arr = InterfaceController.Instance.Tutorials.Container.Arrow;
        var mask = InterfaceController.Instance.Tutorials.Container.Mask;
        for (int i = 0; i < _objectToShow.Count; i++)
        {
            var go = _objectToShow[i];
            // A missing or inactive target saves the tutorial as read; a missing one is dropped,
            // while an inactive one still gets a mask and arrow.
            if (go == null || !go.activeInHierarchy)
            {
                InterfaceController.Instance.Tutorials.MarkAsRead(this);
                if (go == null)
                {
                    // Decrementing i after the removal makes the next item land on the same index,
                    // so none is skipped and the lists stay aligned.
                    _objectToShow.RemoveAt(i--);
                    continue;
                }
            }
            var tautoobj = Instantiate(mask, new Vector3(0, 0, 0), Quaternion.identity, _back);
            _masks.Add(tautoobj.GetComponent<MaskClickHandler>());

            tautoobj = Instantiate(arr, new Vector3(0, 0, 0), Quaternion.identity, _back);
            _arrows.Add(tautoobj.GetComponent<TutorialArrowController>());

            // Each mask is given Accept as its callback. _masks[i] relies on the lists staying
            // aligned with _objectToShow.
            _masks[i].Init(go, Accept);
            // The arrow gets the mask's transform and rect plus the target and back positions,
            // captured once at setup.
            _arrows[i].Init(_masks[i].transform, _masks[i].GetComponent<RectTransform>().rect, go.transform.position, _back.transform.position);
        }
    }

    protected override IEnumerator Show(bool state, Action onComplete = null)
    {
        // The lock is released on every path, including the early exit below.
        LockController.Instance.Lock(this);
        // The overlay finishes without showing when a fade is already running, when it is already
        // read, or when any target is inactive; onComplete, or else the stored callback, still
        // runs in all these cases.
        if (_isCoroutineRunning || InterfaceController.Instance.Tutorials.IsTutorialRead(gameObject) || _objectToShow.Find((x) => !x.activeSelf) != null)
        {
            (onComplete ?? _onComplete)?.Invoke();
            SetTutorialDone();
            gameObject.SetActive(false);
            LockController.Instance.UnLock(this);
            yield break;
        }

        _isCoroutineRunning = true;

        // A new callback replaces the stored one, while a call without one keeps it, so a later
        // hide can still run the callback given when showing.
        if (onComplete != null) _onComplete = onComplete;

        for (int i = 0; i < _objectToShow.Count; i++)
        {
            _masks[i].gameObject.SetActive(state);
            _arrows[i].gameObject.SetActive(state);
        }
        bool isAchived = false;
        float dt = 0;
        while (!isAchived)
        {
            // Example at 60 fps: unpaused, dt is about 0.033, so a fade-in takes 30 frames and a
            // fade-out, doubled again, takes 15. With IgnorePause the same fades take 60 and 30
            // frames.
            dt = IgnorePause
                ? Time.unscaledDeltaTime
                : 2f * Time.deltaTime;
            _alpha.alpha += state ? +dt : -dt * 2f;
            yield return null;
            // The check runs after the yield; any overshoot past 0 or 1 is then snapped by the
            // assignment below.
            if (state && _alpha.alpha >= 1 || !state && _alpha.alpha <= 0)
            {
                isAchived = true;
            }
        }
        _alpha.alpha = state ? 1 : 0;
        // Only a hide finishes the tutorial: it runs and clears the callback, raises OnDone and
        // deactivates the object. A show leaves it active.
        if (!state)
        {
            _onComplete?.Invoke();
            SetTutorialDone();
            _onComplete = null;
            gameObject.SetActive(state);
        }
        LockController.Instance.UnLock(this);
        _isCoroutineRunning = false;
    }
}
#region TargetsZoneController
/// <summary>
/// The serialized base for resolvers that turn a TutorialTarget into scene objects. TutorialCanvas
/// holds them by reference, and TutorialController picks the first one whose Type matches.
/// </summary>
[Serializable]
public abstract class TutorialHandler
{
    [SerializeField] TutorialTargetType _type;
    public TutorialTargetType Type => _type;

    public abstract List<GameObject> AddTarget(TutorialTarget targetData);
}
#endregion
