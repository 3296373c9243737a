/*
 * Slides the inventory panel up and down. Once the player turns on sliding mode with the lock
 * button, the panel drops to a lower resting offset when the pointer leaves, and rises when the
 * pointer enters or items are being added. _addingToInvCounter counts additions in progress and
 * keeps the panel raised until it is back to zero. _lockPanelRoutine holds the one running slide
 * so that a new slide can stop it first. Init must run before the buttons work.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventoryPanelController : UIController, IPointerEnterHandler, IPointerExitHandler
{
    public bool IsSliding => _isSliding;
    
    private bool _isSliding;
    private bool _isPointerOn;
    private int _addingToInvCounter;
    
    [SerializeField]
    private Button _btnLock;
    [SerializeField]
    private Button _btnUnlock;

    private int _hiddenPosition = -200;
    
    [SerializeField]
    [Tooltip("Y-offset for locked inventory")]
    private int _lockedPosition = -95;
    
    private int _targetTopPosition;    
    private int _targetBottomPosition;
    
    private Coroutine _lockPanelRoutine;

    public void Init()
    {
        _btnLock.onClick.AddListener(()=> LockPanel(true));
        _btnUnlock.onClick.AddListener(()=> LockPanel(false));

        _targetTopPosition = 0;
        _targetBottomPosition = _lockedPosition;
    }

    /// <summary>
    /// Calls come in pairs. Two adds raise the count to 2 and lift the panel. The first finish
    /// leaves 1 and nothing moves. The second leaves 0 and, if the pointer is off the panel, the
    /// panel drops.
    /// </summary>
    public void NotifyAboutAddingToInventory(bool isAdding)
    {
        if (isAdding)
        {
            _addingToInvCounter++;
            if (_isSliding) CoroutinesHandler(false);
        }
        else
        {
            _addingToInvCounter--;

            if (_addingToInvCounter == 0 && _isSliding && !_isPointerOn)
            {
                CoroutinesHandler(true);
            }
        }
    }

    protected override IEnumerator Show(bool state, System.Action onComplete = null)
    {
        LockController.Instance.Lock(this);
        
        // A sliding panel rests here: at the locked offset (-95 by default) while shown, and at
        // the hidden offset (-200) while hidden.
        _targetBottomPosition = state ? _lockedPosition : _hiddenPosition;
        var targetPosition = state ? _targetTopPosition : _hiddenPosition;

        yield return StartCoroutine(MovePanelOnYAxis(targetPosition));

        LockController.Instance.UnLock(this);
        onComplete?.Invoke();
    }

    public void HideImmediately()
    {
        transform.localPosition = new Vector3(0, _hiddenPosition, 0);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        _isPointerOn = true;
        
        if (_isSliding && _addingToInvCounter == 0) CoroutinesHandler(false);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        // While LockController reports the inventory lock on, the exit is ignored and _isPointerOn
        // stays true, so finishing additions will not drop the panel.
        if (LockController.Instance.IsInventoryLockOn)
        {
            return;
        }
        
        _isPointerOn = false;
        
        if (_isSliding && _addingToInvCounter == 0) CoroutinesHandler(true);
    }
    
    public void CoroutinesHandler(bool goDown)
    {
        // Raising is allowed whenever sliding; lowering also needs no additions in progress.
        if ((_isSliding && _addingToInvCounter == 0 && goDown)
            || (_isSliding && !goDown))
        {
            if (_lockPanelRoutine != null) StopCoroutine(_lockPanelRoutine);
            _lockPanelRoutine = null;
            MoveLockedPanel(goDown);
        }
    }

    private void LockPanel(bool goDown)
    {
        _isSliding = goDown;
        
        _btnLock.gameObject.SetActive(!_isSliding);
        _btnUnlock.gameObject.SetActive(_isSliding);

        // In sliding mode, a later Show(true) stops at the locked offset instead of 0.
        _targetTopPosition = _isSliding ? _lockedPosition : 0;
    }

    private void MoveLockedPanel(bool goDown)
    {
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(goDown ? CommonSounds.TooltipHide : CommonSounds.TooltipShow);

        float targetPosition = goDown ? _targetBottomPosition : 0;
        _lockPanelRoutine = StartCoroutine(MovePanelOnYAxis(targetPosition));
    }
    
    private void OnDestroy()
    {
        StopAllCoroutines();
        KillPanelTween();
        
        _btnLock.onClick.RemoveAllListeners();
        _btnUnlock.onClick.RemoveAllListeners();
    }
}
