using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using HOSystem;
using HintSystem;
using Notes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Zone opened from an inventory item; it fades in over the scene, tracks pending actions and
/// removes its item from the inventory once no ACTION remains.
/// </summary>
public class InvZoneController : ZoneControllerBase
{
    [SerializeField]
    [Tooltip("mmg/mho/interactives")]
    protected List<GameObject> _extraZoneEvents;
    public List<GameObject> ExtraZoneEvents => _extraZoneEvents;

    private Animator _animator;
    private Image _faderImage;
    private CanvasGroup _canvasGroup;
    private Image _closeButtonImage;
    private Button _faderButton;
    private Button _closeButton;

    private List<InventoryObjectData> _itemsToUseInZone;

    public bool IsItCurrentlyGate
    {
        get => _isItCurrentlyGate;
        set => _isItCurrentlyGate = value;
    }
    private bool _isItCurrentlyGate = false;

    private List<GameObject> _actionsInExecution;

    public override void Init()
    {
        _isTransitioning = false;

        _canvasGroup = GetComponent<CanvasGroup>();

        // Starts fully transparent so the first open fades in from zero.
        _canvasGroup.alpha = 0;

        SetListOfUseZones();

        // Must exist before any RemoveActionFromList call, which reads it right after Init.
        _actionsInExecution = new List<GameObject>();

        _wasInited = true;

        AddToHintableList(_actionsInZone);
        AddToHintableList(_extraZoneEvents);

        InitHOs();
    }

    /// <summary>
    /// Also sets gate from iconcontroller if this invzone has saved GateToScene
    /// </summary>
    /// <param name="iconController"></param>
    public void GetInvAnimatorAndCheckGate(ComplexIconController iconController)
    {
        // The animator lives on the inventory icon, not on the zone; UpdatePlusActivity and
        // ResetPlusTrigger need this call to have run first.
        _animator = iconController.GetComponent<Animator>();
        
        string key = gameObject.name + "_gate";

        // A saved gate key means the zone now leads to a scene, so the loupe badge replaces the
        // plus and the item is kept in the inventory.
        if (SaverAdapter.HasKey(key)) {
          iconController.GateToScene = SaverAdapter.GetString(gameObject.name + "_gate");
          _isItCurrentlyGate = true;
        }
    }

    public void SetFaderAndCloseButton(GameObject fader, GameObject closeButton)
    {
        _fader = fader;
        _btnClose = closeButton;

        _faderButton = _fader.GetComponent<Button>();
        _closeButton = _btnClose.GetComponent<Button>();

        _faderImage = _fader.GetComponent<Image>();
        _closeButtonImage = _btnClose.GetComponent<Image>();
    }

    /// <summary>
    /// want to cashe list of items to use here, so we won't need to iter on each UpdatePlus
    /// </summary>
    private void SetListOfUseZones()
    {
        // Only drop actions are cached, so CheckItemToUseAndUpdatePlus reacts just to items that
        // can be dropped here.
        _itemsToUseInZone = new List<InventoryObjectData>();

        foreach (var action in _actionsInZone)
        {
            OnDropEvent onDropEvent = action.GetComponent<OnDropEvent>();

            if (onDropEvent != null && onDropEvent != null)
            {
                _itemsToUseInZone.Add(onDropEvent.InvObj);
            }
        }
    }

    /// <summary>
    /// Sets obj to _actionsInExecution list
    /// Just to notify that this zone isn`t empty, but has action in process
    /// </summary>
    /// <param name="action"></param>
    public void NotifyAboutEventExecution(GameObject action)
    {
        // Duplicates are skipped so one removal clears the action.
        if (!_actionsInExecution.Contains(action))
            _actionsInExecution.Add(action);
    }

    /// <summary>
    /// Removes action from zone actions list and updates hintables list
    /// Also removes Inventory item here
    /// </summary>
    /// <param name="action"></param>
    public override void RemoveActionFromList(GameObject action, bool forceRemove = false)
    {

        // Removal can arrive before Init when a save is replayed, so the lists are built lazily
        // here.
        if (!_wasInited)
            Init();

        if (_actionsInExecution.Contains(action))
        {
            _actionsInExecution.Remove(action);
        }

        if (!_actionsInZone.Contains(action))
            return;

        // Only ACTION-tagged objects leave the list; notes stay and just refresh the badge.
        if (action.CompareTag(Tags.ACTION))
        {
            _actionsInZone.Remove(action);

            IHintable hintableToRemove = _hintables.Find(x => x.GetName() == action.name);

            if(hintableToRemove != null)
                _hintables.Remove(hintableToRemove);

            if (!DoesContainUndoneActions())
            {
                //Check for objInInventory to close zone and delete item from inventory
                GameObject objInInventory = Inventory.Instance.InventoryList.Find(obj => obj.name == gameObject.name);

                // A gate zone keeps its inventory item even when empty, because the item still
                // opens the scene.
                if (objInInventory != null && !_isItCurrentlyGate)
                {
                    Inventory.Instance.DeleteItemFromInventory(objInInventory);
                }
            }
            else
            {
                UpdatePlusActivity();
            }
        }
        else if (action.CompareTag(Tags.NOTE))
        {
            UpdatePlusActivity();
        }
    }

    /// <summary>
    /// Removes action from zone actions list and updates hintables list
    /// </summary>
    /// <param name="action"></param>
    public override void RemoveActionFromListInLoadingMode(GameObject action, bool forceRemove = false)
    {
        if (!_wasInited)
            Init();

        if (action.CompareTag(Tags.ACTION))
        {
            _actionsInZone.Remove(action);

            IHintable hintableToRemove = _hintables.Find(x => x.GetName() == action.name);

            if (hintableToRemove != null)
                _hintables.Remove(hintableToRemove);
        }
    }

    /// <summary>
    /// Changes animator parameters depending on actionInZone count (If gate in inv than loupe is not active)
    /// </summary>
    public void UpdatePlusActivity()
    {
        // Gate zones always show the loupe, whatever actions remain.
        if (_isItCurrentlyGate)
        {
            ResetPlusTrigger("activeLoupe");
            return;
        }

        if (!Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.PLUSITEMS])
        {
            ResetPlusTrigger("inactivePlus");
            return;
        }
        
        // Only the first action is checked for a win_ prefix or an active OnEnableEvent, which
        // forces the plus on.
        if (_actionsInZone.Count > 0)
        {
            //Temp solution to remove plus icon when we don't have note to act on
            if (_actionsInZone[0].name.ToLower().StartsWith("win_") ||  _actionsInZone[0].GetComponent<OnEnableEvent>() != null && _actionsInZone[0].activeSelf)
            {
                ResetPlusTrigger("activePlus");
                return;
            }
        }

        // The plus shows if any active note or SAVEACTION list can be acted on right now;
        // otherwise it goes inactive.
        foreach (var action in _actionsInZone)
        {
            //Search for any action in invZone that can act on itselt (Inv + Inv or Inv + Zoom)
            if (action.activeSelf)
            {
                if (action.CompareTag(Tags.NOTE))
                {
                    if (DoesNoteHaveAvailableActions(action))
                    {
                        ResetPlusTrigger("activePlus");
                        return;
                    }
                }

                foreach (var currentAction in action.GetComponents<ActionList>())
                { 
                    //If we find Save action -> check in non-instant events and click events for any action that can be active
                    if (currentAction.ActionSteps.Find(step => step.Steptype == STEPTYPE.SAVEACTION) != null)
                    { 
                        //drop event
                        OnDropEvent dropEvent = currentAction as OnDropEvent;

                        if (dropEvent != null && dropEvent.IsInputActive())
                        {
                            // A drop counts only if the needed item is actually in the inventory.
                            var item = Inventory.Instance.FindCompleteObjectInInventory(dropEvent.InvObj.name);

                            if (item != null)
                            {
                                ResetPlusTrigger("activePlus");
                                return;
                            }
                        }

                        //click event
                        OnClickEvent clickEvent = currentAction as OnClickEvent;

                        if (clickEvent != null && clickEvent.IsInputActive())
                        {
                            ResetPlusTrigger("activePlus");
                            return;                            
                        }
                    }
                }
            }
        }

        ResetPlusTrigger("inactivePlus");
    }

    public void ResetPlusTrigger(string trigger)
    {
        // Every badge trigger is cleared first so a queued older trigger cannot fire after the new
        // one.
        _animator.ResetTrigger("activePlus");
        _animator.ResetTrigger("inactivePlus");
        _animator.ResetTrigger("activeLoupe");
        _animator.ResetTrigger("inactiveLoupe");

        _animator.SetTrigger(trigger);
    }

    private bool DoesNoteHaveAvailableActions(GameObject noteObj)
    {
        if (noteObj.TryGetComponent<SmallUniversalNoteController>(out var noteController))
        {
            if (noteController.ShouldPlusBeActive())
                return true;
        }

        return false;
    }

    /// <summary>
    /// Can be changed to something more convenient
    /// </summary>
    /// <param name="invItemName"></param>
    public void CheckItemToUseAndUpdatePlus(string invItemName)
    {
        if (!_wasInited)
            Init();

        //check if there is such item in inv zone
        if (_itemsToUseInZone.Exists(i => i.name == invItemName))
        {
            UpdatePlusActivity();
        }
    }

    /// <summary>
    /// Input is locked until the fade ends; HandlePostAnimation unlocks it.
    /// </summary>
    public override void OpenZone()
    {
        LockController.Instance.Lock(this);

        _isTransitioning = true;

        // Listeners are cleared before adding so repeated opens do not stack CloseZone calls.
        _faderButton.onClick.RemoveAllListeners();
        _faderButton.onClick.AddListener(() =>
        {
            CloseZone();
        });

        _fader.SetActive(true);

        _closeButton.onClick.RemoveAllListeners();
        _closeButton.onClick.AddListener(() =>
        {
            CloseZone();
        });

        _btnClose.SetActive(true);

        AnimateInvZone(true);
    }

    /// <summary>
    /// This one should have additional checks
    /// I don`t want to rewrite it too hard but some flags are flying around to prevent closing while transitioning/notechanging/etc
    /// </summary>
    public override void CloseZone()
    {
        // prevent multiple closings by checking transition
        if (_isTransitioning)
            return;

        LockController.Instance.Lock(this);

        // Runs before the fade so the remaining pickups run even though the zone is closing.
        GetLastItems();

        _isTransitioning = true;

        //Close note if open
        if (PlayerInfo.Instance.ActiveNote)
        {
            PlayerInfo.Instance.ActiveNote.CloseNote();
        }

        AnimateInvZone(false);
    }

    public void InstantClose()
    {
        // Skips the tween, so the lock, alpha and colours are reset by hand to match a finished
        // close.
        PlayerInfo.Instance.ActiveZone = null;

        _fader.SetActive(false);
        _btnClose.SetActive(false);

        this.gameObject.SetActive(false);

        _canvasGroup.alpha = 0;

        _faderImage.color = new Color(0, 0, 0, 0);
        _closeButtonImage.color = new Color(1, 1, 1, 0);

        _isTransitioning = false;
        LockController.Instance.UnLock(this);
    }

    private void AnimateInvZone(bool toOpen)
    {
        HandlePreAnimation(toOpen);

        float targetAlpha = toOpen ? 1 : 0;

        // All three fades start at time 0 and run in parallel over TWEEN_DURATION (0.5 s); the
        // fader stops at 0.7 alpha.
        Sequence sequence = DOTween.Sequence(); //Create non-linear consequence of animations
        sequence.Insert(0, _canvasGroup.DOFade(targetAlpha, TWEEN_DURATION));
        sequence.Insert(0, _faderImage.DOFade(toOpen ? TARGET_FADER_ALPHA : 0, TWEEN_DURATION));
        sequence.Insert(0, _closeButtonImage.DOFade(targetAlpha, TWEEN_DURATION));
        // Killed if the zone is destroyed, so OnComplete never runs on a dead object;
        // ZoneControllerBase.OnDestroy releases the lock instead.
        sequence.Play().SetLink(gameObject, LinkBehaviour.KillOnDestroy).OnComplete(() => { HandlePostAnimation(toOpen); });
    }

    private void HandlePreAnimation(bool isOpenAnimation)
    {
        if (isOpenAnimation)
            OnPreOpen?.Invoke();
        else
            OnPreClose?.Invoke();
    }

    private void HandlePostAnimation(bool isOpenAnimation)
    {
        _isTransitioning = false;
        LockController.Instance.UnLock(this);

        if (isOpenAnimation)
            OnOpen?.Invoke();
        else
        {
            _fader.SetActive(false);
            _btnClose.SetActive(false);

            this.gameObject.SetActive(false);
            // If another zone became active while this one closed, it is opened now that this one
            // is hidden.
            if (PlayerInfo.Instance.ActiveZone != null && PlayerInfo.Instance.ActiveZone != this)
            {
                PlayerInfo.Instance.ActiveZone.OpenZone();
            }
            else
                PlayerInfo.Instance.ActiveZone = null;

            OnClose?.Invoke();
        }
    }

    private void GetLastItems()
    {
        // Fires only when every remaining action is a "get" pickup or a note.
        if (_actionsInZone.Find(o=>!o.name.StartsWith("get") && !o.CompareTag(Tags.NOTE)) == null)
        {
            Executor.Instance.StartCoroutine(GetLastItemsCoroutine());
        }
    }

    private IEnumerator GetLastItemsCoroutine()
    {
        //prevent this inside a forEach crash
        List<GameObject> temp = new List<GameObject>(_actionsInZone);

        for (int i = 0; i < temp.Count; i++)
        {
            if (!temp[i].CompareTag(Tags.NOTE) && !IsEventInExecution(temp[i]))
            {
                // Pickups run one after another; each non-note entry is assumed to carry an
                // OnClickEvent.
                yield return Executor.Execute(temp[i].GetComponent<OnClickEvent>().ActionSteps);
            }
        }

        // Cleared after execution so the loop works on a copy and the list ends empty.
        _actionsInZone.Clear();

        GameObject objInInventory = Inventory.Instance.InventoryList.Find(obj => obj.name == gameObject.name);

        if (objInInventory != null && !_isItCurrentlyGate)
        {
            Inventory.Instance.DeleteItemFromInventory(objInInventory);
        }
    }

    /// <summary>
    /// Experimental method. Needed to prevent situation 
    /// when last item in zone launches SETMODE event
    /// </summary>
    /// <param name="obj"></param>
    /// <returns></returns>
    private bool IsEventInExecution(GameObject obj)
    {
        ActionList eventAL;
        // AUTOGET targets of running events are added as running too, so they are not executed
        // twice.
        foreach(var i in new List<GameObject>(_actionsInExecution))
        {
            eventAL = i.GetComponent<ActionList>();
            if (eventAL != null)
            {
                foreach (var action in eventAL.ActionSteps)
                {
                    if(action.Steptype == STEPTYPE.AUTOGET)
                    {
                        if(!_actionsInExecution.Contains(action.Obj))
                            _actionsInExecution.Add(action.Obj);
                    }
                }
            }
        }

        return _actionsInExecution.Contains(obj);
    }

    private void InitHOs()
    {
        foreach(var i in _extraZoneEvents)
        {
            // Only objects tagged "mho" get their hidden-object controller initialised.
            if (i.CompareTag("mho"))
            {
                UniversalHOController zoneHOController = i.GetComponent<UniversalHOController>();

                if (zoneHOController != null)
                    zoneHOController.InitHO();
            }
        }
    }
}
