/*
 * Base for zone controllers. It holds the fader, the close button, the zone's action objects, four
 * UnityEvents fired around opening and closing, the transition and init flags, and the hintables
 * list. Subclasses supply Init, opening, closing and the two removal paths. The base gives them
 * the ACTION-tag check, hintable registration and lock release on destroy.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public abstract class ZoneControllerBase : MonoBehaviour, IDebuggable
{
    [SerializeField] protected GameObject _fader;
    [SerializeField] protected GameObject _btnClose;

    /// <summary>
    /// Entries may carry any tag, but only ACTION-tagged ones count as undone work.
    /// </summary>
    [SerializeField] protected List<GameObject> _actionsInZone;

    [SerializeField] protected UnityEvent _onPreOpen;
    [SerializeField] protected UnityEvent _onOpen;
    [SerializeField] protected UnityEvent _onPreClose;
    [SerializeField] protected UnityEvent _onClose;

    public bool IsTransitioning => _isTransitioning;

    /// <summary>
    /// This is true while an open or close animation runs. OnDestroy uses it to decide whether a
    /// lock is still held.
    /// </summary>
    protected bool _isTransitioning;
    protected bool _wasInited;

    /// <summary>
    /// Tweens last half a second, and an open zone's fader image fades to 0.7 alpha.
    /// </summary>
    protected const float TWEEN_DURATION = 0.5f;
    protected const float TARGET_FADER_ALPHA = 0.7f;

    /// <summary>
    /// GO to take every needed component
    /// </summary>
    public abstract void Init();

    #region Properties
    public GameObject Fader { get => _fader; set => _fader = value; }
    public GameObject BtnClose { get => _btnClose; set => _btnClose = value; }
    public List<GameObject> ActionsInZone => _actionsInZone;

    public UnityEvent OnPreOpen { get => _onPreOpen; set => _onPreOpen = value; }
    public UnityEvent OnOpen { get => _onOpen; set => _onOpen = value; }
    public UnityEvent OnPreClose { get => _onPreClose; set => _onPreClose = value; }
    public UnityEvent OnClose { get => _onClose; set => _onClose = value; }

    public List<IHintable> Hintables => _hintables;
    protected List<IHintable> _hintables = new List<IHintable>();
    #endregion

    /// <summary>
    /// Takes action from zone actions list + updates list of interactables
    /// </summary>
    /// <param name="action"></param>
    public abstract void RemoveActionFromList(GameObject action, bool forceRemove = false);
    public abstract void RemoveActionFromListInLoadingMode(GameObject action, bool forceRemove = false);

    public abstract void OpenZone();
    public abstract void CloseZone();

    protected void OnDestroy()
    {
        // The lock is released only if the object dies mid-transition. The null check covers a
        // LockController already gone during teardown.
        if (_isTransitioning)
            if(LockController.Instance != null)
                LockController.Instance.UnLock(this);
    }
    
    protected bool DoesContainUndoneActions()
    { 
        // Returns at the first ACTION-tagged entry. An empty list, or one with only notes, gives
        // false.
        foreach (var action in _actionsInZone)
        {
            if (action.CompareTag(Tags.ACTION))
            {
                return true;
            }
        }

        return false;
    }

    protected void AddToHintableList(List<GameObject> objectsToAdd)
    {
        IHintable hintableObj;
        foreach (GameObject obj in objectsToAdd)
        {
            // Each object contributes at most one IHintable, picked by the hint controller from
            // its components. The Contains check keeps repeated calls from adding duplicates.
            hintableObj = HintSystem.HintController.GetPriorityIHintable(obj, obj.GetComponents<IHintable>());

            if (hintableObj != null && !_hintables.Contains(hintableObj))
            {
                _hintables.Add(hintableObj);
            }
        }
    }
}
