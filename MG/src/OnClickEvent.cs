/*
 * Runs its action steps when the pointer is pressed and manages the four components that decide
 * whether it can take that press: Image, EmptyGraphic, Collider2D and CanvasGroup. The TryGet
 * helpers cache each component after the first successful lookup, and TurnInputOff, IsInputActive
 * and IsHintable all read the same four switches.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class OnClickEvent : ActionList, IPointerDownHandler, IDebuggable
{
    public event Action OnClickEventComplete;

    private Image _image;
    private EmptyGraphic _emptyGraphic;
    private Collider2D _collider;
    private CanvasGroup _canvasGroup;

    /// <summary>
    /// Returns true whenever a cached or newly found component exists. While none is found, every
    /// call repeats the lookup; the other three helpers work the same way.
    /// </summary>
    private bool TryGetImage(out Image image)
    {
        image = _image;
        if (_image == null && TryGetComponent(out _image))
        {
            image = _image;
            return true;
        }

        return _image != null;
    }

    private bool TryGetCollider(out Collider2D collider)
    {
        collider = _collider;
        if (_collider == null && TryGetComponent(out _collider))
        {
            collider = _collider;
            return true;
        }

        return _collider != null;
    }

    private bool TryGetCanvasGroup(out CanvasGroup canvasGroup)
    {
        canvasGroup = _canvasGroup;
        if (_canvasGroup == null && TryGetComponent(out _canvasGroup))
        {
            canvasGroup = _canvasGroup;
            return true;
        }

        return _canvasGroup != null;
    }

    private bool TryGetEmptyGraphic(out EmptyGraphic emptyGraphic)
    {
        emptyGraphic = _emptyGraphic;
        if (_emptyGraphic == null && TryGetComponent(out _emptyGraphic))
        {
            emptyGraphic = _emptyGraphic;
            return true;
        }

        return _emptyGraphic != null;
    }

    /// <summary>
    /// An action containing SAVEACTION loses input before running, so it cannot be started twice.
    /// The completion event is passed as a delegate value, so handlers added after this call are
    /// not invoked for this run.
    /// </summary>
    public virtual void OnPointerDown(PointerEventData eventData)
    {
        if (ActionSteps.Find(step => step.Steptype == STEPTYPE.SAVEACTION) != null)
            TurnInputOff();

        Executor.Execute(ActionSteps, gameObject, OnClickEventComplete);
    }

    /// <summary>
    /// Restoring a saved state leaves the object unclickable before base Load runs.
    /// </summary>
    public override void Load()
    {
        TurnInputOff();

        base.Load();
    }

    public void TurnInputOff()
    {
        if (TryGetCanvasGroup(out CanvasGroup cg))
            cg.blocksRaycasts = false;

        if (TryGetImage(out Image im))
            im.raycastTarget = false;

        if (TryGetEmptyGraphic(out EmptyGraphic eg))
            eg.raycastTarget = false;

        if (TryGetCollider(out Collider2D col))
            col.enabled = false;
    }

    /// <summary>
    /// A Collider2D, when present, decides alone. Otherwise Image, EmptyGraphic and CanvasGroup
    /// must each allow raycasts, and a missing one counts as allowing them.
    /// </summary>
    public bool IsInputActive()
    {
        if (!gameObject.activeSelf)
            return false;

        if(TryGetCollider(out Collider2D col))
            return col.enabled;

        bool im = true,
             eg = true,
             cg = true;

        if (TryGetImage(out Image i))
            im = i.raycastTarget;

        if (TryGetEmptyGraphic(out EmptyGraphic e))
            eg = e.raycastTarget;

        if (TryGetCanvasGroup(out CanvasGroup c))
            cg = c.blocksRaycasts;

        return im && eg && cg;
    }

    public override bool IsHintable()
    {
        bool im = true,
             cg = true,
             col = true,
             eg = true;

        if (TryGetImage(out Image i))
            im = i.raycastTarget;

        if (TryGetEmptyGraphic(out EmptyGraphic e))
            eg = e.raycastTarget;

        if (TryGetCollider(out Collider2D c))
            col = c.enabled;

        if (TryGetCanvasGroup(out CanvasGroup t))
            cg = t.blocksRaycasts;

        // The enclosing zone and the name used to look up done events are resolved once and
        // cached.
        if (!_isHintableInited)
        {
            _isHintableInited = true;
            _hintableRoot = GetComponentInParent<ZoneControllerBase>(true);
            _hintableRootName = _hintableRoot == null ? GetName() : _hintableRoot.name;
        }

        // With input open and the event not done under the zone name (or the area name when there
        // is no zone), a ZZController needs its gate active, an InvZoneController needs its item
        // in inventory, and otherwise the object must be active in the hierarchy.
        if (gameObject.activeSelf && im && col && cg && eg)
        {
            if (!PlayerInfo.Instance.IsEventDone(_hintableRoot != null ? _hintableRootName : LocationController.Current.AreaName, GetName()))
            {
                if (_hintableRoot is ZZController zzController)
                    return zzController.Gate.activeInHierarchy;

                if (_hintableRoot is InvZoneController)
                    return Inventory.Instance.FindObjectInInventory(_hintableRootName) != null;

                return gameObject.activeInHierarchy;
            }
        }

        return false;
    }
}
