/*
 * Zoom zone that jumps out of its gate object and back into it. Init, run from Awake if not done
 * yet, caches the fader parts and canvas group, parks the zone at the gate at zero scale, and
 * registers hintables. Opening marks this as the active zone and animates scale, fades and a jump
 * to _openPosition. Closing shuts any open note, hands over to another active zone or clears it,
 * then animates back to the gate. When no ACTION-tagged entries remain, the gate is hidden or
 * emptied and the zone closes. The lock taken in CloseZone is released in HandlePostAnimation.
 */
using System;
using DG.Tweening;
using HintSystem;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Default ZoZa Zone Controller
/// </summary>
public class ZZController : ZoneControllerBase
{
    [SerializeField] protected GameObject _gate;
    public GameObject Gate { get => _gate; set => _gate = value; }

    protected CanvasGroup _zzCanvasGroup;
    /// <summary>
    /// World position the zone jumps to when opening; the cast to Vector3 in AnimateZoomZone gives
    /// it z = 0.
    /// </summary>
    protected Vector2 _openPosition = new(0, 15);

    /// <summary>
    /// Height of the single arc passed to DOJump.
    /// </summary>
    protected const float JUMP_POWER = 150;

    protected Button _faderBtn;
    protected Image _faderImage;

    /// <summary>
    /// Takes action from zone actions list + updates list of interactables + close zone if it is empty
    /// Only for actions from inv items
    /// </summary>
    /// <param name="action"></param>
    public override void RemoveActionFromList(GameObject action, bool forceRemove = false)
    {
        if (_actionsInZone.Contains(action))
        {
            // Only ACTION-tagged entries are removed unless forceRemove is set, so notes and other
            // entries stay listed.
            if (action.CompareTag(Tags.ACTION) || forceRemove)
            {
                _actionsInZone.Remove(action);

                IHintable hintableToRemove = _hintables.Find(x => x.GetName() == action.name);

                if (hintableToRemove != null)
                    _hintables.Remove(hintableToRemove);

                // When no ACTION-tagged entry is left, the gate is updated and the zone closes if
                // it is visible.
                if (!DoesContainUndoneActions())
                {
                    HandleGate();
                
                    if (gameObject.activeSelf)
                        CloseZone();
                }
            }
        }
    }

    /// <summary>
    /// Takes action from zone actions list + updates list of interactables
    /// </summary>
    /// <param name="action"></param>
    public override void RemoveActionFromListInLoadingMode(GameObject action, bool forceRemove = false)
    {
        if (_actionsInZone.Contains(action))
        {
            if (action.CompareTag(Tags.ACTION) || forceRemove)
            {
                _actionsInZone.Remove(action);
                IHintable hintableToRemove = _hintables.Find(x => x.GetName() == action.name);

                if (hintableToRemove != null)
                    _hintables.Remove(hintableToRemove);

                // In loading mode the gate state is updated, but nothing is animated or closed.
                CheckGateOnLoad();
            }
        }
    }

    public void CheckGateOnLoad()
    {
        if (!DoesContainUndoneActions())
        {
            HandleGate();
        }
    }

    protected void HandleGate()
    {
        // An empty list hides the whole gate. If only non-action entries remain, such as a note,
        // the gate stays but its children are hidden.
        if (_actionsInZone.Count == 0)
            _gate.SetActive(false);
        else
            foreach (Transform child in _gate.transform)
                child.gameObject.SetActive(false);
    }

    protected void Awake()
    {
        if (!_wasInited)
            Init();
    }

    public override void Init()
    {
        _isTransitioning = false;

        _faderBtn = _fader.GetComponent<Button>();
        _faderImage = _faderBtn.GetComponent<Image>();

        _zzCanvasGroup = GetComponent<CanvasGroup>();

        // Starting at the gate with zero scale makes the first open grow out of the gate.
        transform.position = _gate.transform.position;
        transform.localScale = Vector3.zero;

        AddToHintableList(_actionsInZone);

        _wasInited = true;
    }

    /// <summary>
    /// Play appropriate animation
    /// </summary>
    public override void OpenZone()
    {
        // The zone is registered as active before animating, because another zone's CloseZone
        // reads this to decide whether to reopen it.
        PlayerInfo.Instance.ActiveZone = this;
        this.gameObject.SetActive(true);

        _isTransitioning = true;

        _faderBtn.onClick.RemoveAllListeners();
        // Listeners are cleared first so repeated opens do not stack close handlers.
        _faderBtn.onClick.AddListener(()=> { CloseZone(); });

        _fader.SetActive(true);
        AnimateZoomZone(true);
    }

    /// <summary>
    /// This one should have additional checks
    /// I don`t want to rewrite it too hard but some flags are flying around to prevent closing while transitioning/notechanging/etc
    /// </summary>
    public override void CloseZone()
    {
        LockController.Instance.Lock(this);

        _isTransitioning = true;

        //Close note if open
        if (PlayerInfo.Instance.ActiveNote)
        {
            PlayerInfo.Instance.ActiveNote.CloseNote();
        }

        // If another zone became active while this one was open, that zone is opened as this one
        // closes. Otherwise no zone stays active.
        if (PlayerInfo.Instance.ActiveZone != null && PlayerInfo.Instance.ActiveZone != this)
        {
            PlayerInfo.Instance.ActiveZone.OpenZone();
        }
        else
            PlayerInfo.Instance.ActiveZone = null;
        
        AnimateZoomZone(false);
    }

    protected void AnimateZoomZone(bool toOpen)
    {
        HandlePreAnimation(toOpen);

        float targetScaleValue = toOpen ? 1 : 0;
        // The same 0 or 1 value drives both the scale and the canvas alpha. Closing jumps back to
        // wherever the gate is now.
        Vector3 targetPosition = toOpen ? (Vector3)_openPosition : _gate.transform.position;

        if (toOpen)
            AudioSystem.Instance.PlayEffectSound(CommonSounds.In_Zoom_CZ);
        else
            AudioSystem.Instance.PlayEffectSound(CommonSounds.Out_Zoom_CZ);

        // All tweens are inserted at time 0, so they run in parallel for TWEEN_DURATION.
        Sequence sequence = DOTween.Sequence(); //Create non-linear consequence of animations
        sequence.Insert(0, transform.DOScale(targetScaleValue, TWEEN_DURATION));
        sequence.Insert(0, _faderImage.DOFade(toOpen? TARGET_FADER_ALPHA : 0f, TWEEN_DURATION));
        sequence.Insert(0, _zzCanvasGroup.DOFade(targetScaleValue, TWEEN_DURATION));

        sequence.Insert(0, transform.DOJump(targetPosition, JUMP_POWER, 1, TWEEN_DURATION));
        // SetLink kills the sequence together with the object. The base OnDestroy releases the
        // lock if a transition was still running.
        sequence.Play().SetLink(gameObject, LinkBehaviour.KillOnDestroy).OnComplete(()=> { HandlePostAnimation(toOpen); });
    }

    protected void HandlePreAnimation(bool isOpenAnimation)
    {
        if (isOpenAnimation)
            OnPreOpen?.Invoke();
        else
            OnPreClose?.Invoke();
    }

    protected void HandlePostAnimation(bool isOpenAnimation)
    {
        // The transition flag is cleared and the lock released before events fire, so handlers can
        // open or close zones again.
        _isTransitioning = false;
        LockController.Instance.UnLock(this);

        if (isOpenAnimation)
            OnOpen?.Invoke();
        else
        {
            _fader.SetActive(false);

            // The gate is hidden only when no entries at all remain.
            if (_actionsInZone.Count == 0)
                _gate.SetActive(false);

            this.gameObject.SetActive(false);

            OnClose?.Invoke();
        }
    }
}
