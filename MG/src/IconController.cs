/*
 * Lets the player pick an inventory icon up with a pointer press, drag it over the scene and drop
 * it on objects. StartDragging moves the icon onto the resizable canvas and runs a drag coroutine
 * that follows the pointer each frame and calls CheckStopDrag on release. While the icon is
 * dragged, the trigger callbacks collect overlapped objects that carry a zone gate, a drop event
 * or a wrong-drop event. CheckStopDrag walks that list to open a zoom zone, run a matching drop
 * and use up the item, or run a wrong-drop reaction. Otherwise the icon flies back to its slot and
 * a SHOWBBT step led by the drop text runs.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;
using DialogueSystem;

public class IconController : IconControllerBase, IPointerDownHandler
{
    /// <summary>
    /// Optional highlight object; HighlightItem only logs a warning and returns when it is
    /// unassigned.
    /// </summary>
    [SerializeField] GameObject _optionalHighlighter;

    /// <summary>
    /// Slot parent captured in StartDragging; FlyBackCoroutine and Delete return the icon here, so
    /// it stays null until the first drag.
    /// </summary>
    protected Transform _startParent;
    /// <summary>
    /// Objects overlapping the dragged icon, in entry order; CheckStopDrag tests them in this order
    /// and the first one that returns wins.
    /// </summary>
    protected List<GameObject> _intersections;
    protected bool _isReadyToDrag;
    /// <summary>
    /// When this is 1, the first matching drop deletes the item; otherwise a saved counter tracks
    /// the uses left.
    /// </summary>
    protected int _numberOfUses;

    /// <summary>
    /// Kept so DropToInventory can stop the drag coroutine when the icon is released.
    /// </summary>
    protected Coroutine _dragCoroutine;

    /// <summary>
    /// One entry per highlight request, duplicates included, so each Add needs its own Remove
    /// before the highlighter hides.
    /// </summary>
    protected List<GameObject> _highlightRequests = new List<GameObject>();

    protected Image _image;
    protected BoxCollider2D _boxCollider2D;

    /// <summary>
    /// Text for the SHOWBBT step that GetDropSteps places first.
    /// </summary>
    protected string _dropBbt;

    public bool IsReadyToDrag { get => _isReadyToDrag; set => _isReadyToDrag = value; }
    public int NumberOfUses { get => _numberOfUses; set => _numberOfUses = value; }
    public string DropBbt { set => _dropBbt = value; }


    #region ### CONTROLLER INIT ###
    /// <summary>
    /// Setup starting variables for inventory icon controller
    /// </summary>
    public override void Init()
    {
        // Init must run before any pointer or trigger event, since those use these references and
        // the list.
        _intersections = new List<GameObject>();
        _image = GetComponent<Image>();
        _boxCollider2D = GetComponent<BoxCollider2D>();
        _isDragging = false;
        _isReadyToDrag = true;
    }
    #endregion


    #region ### BBT ###
    /// <summary>
    /// Hide popup and start dragging the icon, if it is ready to be dragged
    /// </summary>
    /// <param name="eventData"></param>
    public void OnPointerDown(PointerEventData eventData)
    {
        // The popup is hidden on every press, even when dragging is not allowed.
        InterfaceController.Instance.HidePopup();

        if (_isReadyToDrag == false)
            return;

        // Prevents a second drag coroutine from starting while one is already running.
        if (_isDragging == false)
            StartDragging();
    }
    #endregion


    #region ### DRAGGING ###
    /// <summary>
    /// Decide, what to do after cursor release
    /// </summary>
    /// <param name="dragType"></param>
    protected void CheckStopDrag(DRAGTYPE dragType)
    {
        bool isDialogueActive = DialogueManagerWrapper.Instance.IsDialogueActive;
        // Set to an overlapped object whose drop event wants another item but which has a click
        // event; the last such object in the loop is kept and used after the loop.
        GameObject clickObjectOnIntersections = null;

        foreach (var intersection in _intersections)
        {
            GateToZzController gateZz = intersection.GetComponent<GateToZzController>();
            OnDropEvent dropEvent = intersection.GetComponent<OnDropEvent>();
            OnWrongDropEvent wrongDrop = null;

            var wrongInvActions = intersection.GetComponents<OnWrongDropEvent>();



            // Picks the wrong-drop component whose WrongInvObj has the same name as this icon;
            // entries with no WrongInvObj never match.
            if (wrongInvActions is { } && wrongInvActions != null)
                wrongDrop = Array.Find(wrongInvActions, w => w.WrongInvObj ? w.WrongInvObj.name == this.gameObject.name : false);

            // Go to zoom zones
            if (isDialogueActive == false && dragType == DRAGTYPE.LAZYDRAG && gateZz)
            {
                ZZController zoomZone = gateZz.ZoomZone.GetComponent<ZZController>();

                if (zoomZone != null)
                {
                    // The zone opens only when no zone is active or the target is an inactive
                    // nested zone, and only if it holds an active drop event for this item; the
                    // method then returns at once.
                    if (PlayerInfo.Instance.ActiveZone == null || IsGateToInactiveNestedZZ(zoomZone))
                    {
                        if (CheckIfZzAwaitsThisObj(zoomZone))
                        {
                            zoomZone.OpenZone();
                            return;
                        }
                    }
                }
            }

#region
            // Use item on something with right effect
            if (dropEvent)
            {
                // A drop counts when its event allows zones or dialogue, or when neither a zone
                // nor a dialogue is active.
                if (dropEvent.IsInZoneOrDialogue || (PlayerInfo.Instance.ActiveZone == null && !isDialogueActive))
                {
                    // Items match by GameObject name, and the target must still be active.
                    if (dropEvent.InvObj.name == this.gameObject.name && intersection.activeSelf)
                    {
                        // Deactivating the target makes later drops fail the activeSelf check, so
                        // this drop can't run again.
                        intersection.SetActive(false);
                        
                        // With NumberOfUses 1 the item is deleted; with 3 HandleMultipleUses
                        // counts the use down instead.
                        if (_numberOfUses == 1)
                            Delete(dropEvent);
                        else
                            HandleMultipleUses(dropEvent);                            

                        // The drop's steps run after the item has been deleted or sent back.
                        Executor.Execute(dropEvent.ActionSteps, intersection, dropEvent.DropSuccess);
                        InterfaceController.Instance.Panels.Inventory.NotifyAboutAddingToInventory(false);
                        return;
                    }

                    // Use item on something with wrong effect
                    else if (intersection.GetComponent<OnClickEvent>())
                        clickObjectOnIntersections = intersection;
                }
            }

            // Use wrong item
            if (wrongDrop)
            {
                if (wrongDrop.IsInZoneOrDialogue || (PlayerInfo.Instance.ActiveZone == null && !isDialogueActive))
                {
                    if ( intersection.activeSelf)
                    {
                        // The icon is sent back before the wrong-drop steps run, and no use is
                        // consumed.
                        DropToInventory();
                        Executor.Execute(wrongDrop.ActionSteps, intersection, null);
                        
                        return;
                    }
                }
            }


#endregion
        }
        // Reached only when no overlapped object returned above.
        DropToInventory();

        // Use item on something with wrong effect
        if (clickObjectOnIntersections != null)
        {
            // The object's click steps are reused, with their SHOWBBT step replaced by the drop
            // text.
            Executor.Execute(GetDropSteps(clickObjectOnIntersections.GetComponent<OnClickEvent>().ActionSteps), clickObjectOnIntersections);
        }
        // The object has no effect
        else
        {
            // With no clickable object, only the drop-text step runs, with a null target.
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.wrong_apply);
            Executor.Execute(GetDropSteps(null), clickObjectOnIntersections);
        }
    }

    protected void OnTriggerEnter2D(Collider2D other)
    {
        // No objects are collected while a note is open.
        if (PlayerInfo.Instance.ActiveNote == null)
        {
            // Skips an object that is already in the list.
            if (_intersections.Exists(x => x == other.gameObject))
                return;

            if (other.gameObject.GetComponent<GateToZzController>() || other.gameObject.GetComponent<OnDropEvent>() || other.gameObject.GetComponent<OnWrongDropEvent>())
                _intersections.Add(other.gameObject);
        }
    }

    protected void OnTriggerExit2D(Collider2D other)
    {
        _intersections.Remove(other.gameObject);
    }
    #endregion


    #region ### MOVE ICON HANDLE ###
    /// <summary>
    /// Start flying back coroutine with needed variables
    /// </summary>
    protected void DropToInventory()
    {
        _isDragging = false;

        StopCoroutine(_dragCoroutine);

        CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);
        StartCoroutine(FlyBackCoroutine());
    }

    /// <summary>
    /// Generate list of steps, which should be done after dropping this item
    /// </summary>
    /// <param name="baseSteps">Optional steps list</param>
    /// <returns></returns>
    protected List<ActionStep> GetDropSteps(List<ActionStep> baseSteps = null)
    {
        List<ActionStep> resultList;
        if (!(baseSteps is { }))
        {
            resultList = new List<ActionStep>();
        }
        else
        {
            // Copies the list so the caller's steps are left unchanged, and removes only the first
            // SHOWBBT step: [SHOWBBT a, X, SHOWBBT b] becomes [drop, X, SHOWBBT b].
            resultList = baseSteps.ToList();
            var index = resultList.FindIndex(step => step.Steptype == STEPTYPE.SHOWBBT);
            if (index != -1)
            {
                resultList.RemoveAt(index);
            }
        }

        var dropActionStep = new ActionStep
        {
            Steptype = STEPTYPE.SHOWBBT,
            String1 = _dropBbt
        };
        resultList.Insert(0, dropActionStep);
        return resultList;
    }

    /// <summary>
    /// Handle item usage counter. If there is no more usages, delete it from inventory
    /// </summary>
    protected void HandleMultipleUses(OnDropEvent drop)
    {
        string itemName = this.gameObject.name;
        // The key is built from the object name, so icons with the same name share one counter.
        var saveKey = $"{itemName}_usecounter";
        // With NumberOfUses 3 and no key, the first use stores 2 and the second stores 1. The
        // third finds 1, so it deletes the key and the item: three uses in all.
        if (SaverAdapter.HasKey(saveKey))
        {
            var getCounterNow = SaverAdapter.GetInt(saveKey);
            if (getCounterNow == 1)
            {
                SaverAdapter.DeleteKey(saveKey);
                Delete(drop);
            }
            else
            {
                DropMultiplyUsedItem(drop, saveKey, getCounterNow - 1);
            }
            
        }
        else
        {
            DropMultiplyUsedItem(drop, saveKey, _numberOfUses - 1);
        }

        // The counter is saved to disk only once the drop event reports success.
        drop.OnDropSuccess += () =>
        {
            SaverAdapter.Save();
        };

    }

    /// <summary>
    /// Saves counter in memory and animates visual drop for item with multiple uses
    /// </summary>
    /// <param name="drop"></param>
    /// <param name="saveKey"></param>
    /// <param name="newCounter"></param>
    protected void DropMultiplyUsedItem(OnDropEvent drop, string saveKey, int newCounter)
    {
        SaverAdapter.SetInt(saveKey, newCounter);

        // Set true here; FlyBackCoroutine sets it back to false when the icon lands.
        InterfaceController.Instance.Panels.Inventory.NotifyAboutAddingToInventory(true);

        // When the drop says the item should not return now, the icon goes through Delete even
        // though uses remain; the counter is already stored.
        if (drop.DoNotReturnInvToInventoryNow)
        {
            Delete(drop);
            return;
        }

        DropToInventory();
    }

    /// <summary>
    /// Delete item from inventory and set initial parent transform
    /// </summary>
    protected void Delete(OnDropEvent drop)
    {
        // StopAllCoroutines ends the drag coroutine and any fly-back, so the icon stays in its
        // slot parent.
        transform.SetParent(_startParent);
        StopAllCoroutines();
        CursorManager.Instance.ShowCursor(CURSORTYPE.DEFAULT);

        Inventory.Instance.DeleteItemFromInventory(gameObject, drop);
    }

    /// <summary>
    /// Check, if Zone awaits this object to use
    /// </summary>
    /// <param name="zz">Target zone</param>
    /// <returns>True, if this zone awaits this unit to get into zone</returns>
    protected bool CheckIfZzAwaitsThisObj(ZZController zz)
    {
        // The zone waits for this item if any of its active action objects has a drop event naming
        // it.
        foreach (var action in zz.ActionsInZone)
        {
            if (action.GetComponent<OnDropEvent>() && action.activeSelf)
                if (action.GetComponent<OnDropEvent>().InvObj.name == this.gameObject.name)
                    return true;
        }

        return false;
    }

    /// <summary>
    /// Check, if door is gate to inactive nested zz
    /// </summary>
    /// <param name="zz">Target zone</param>
    /// <returns>True if this gate is inactive nested zz</returns>
    protected bool IsGateToInactiveNestedZZ(ZZController zz)
    {
        return zz is NestedZoneController && !zz.gameObject.activeSelf;
    }

    protected IEnumerator FlyBackCoroutine()
    {
        Scale(DOWNSCALE_VALUE);

        // The collider and raycast stay off during the flight, so no overlaps are collected and
        // the icon can't be grabbed again.
        _boxCollider2D.enabled = false;
        _image.raycastTarget = false;
        Vector2 startDragPosition = _startParent.position;

        // The target is read again each frame, so a slot that moves is still reached. At 2500
        // units per second and 60 fps, the icon moves about 41.7 units a frame.
        while (!DragDropHelpMethods.AreVectorsEqual(transform.position, startDragPosition))
        {
            startDragPosition = _startParent.position;
            transform.position = Vector2.MoveTowards(transform.position, startDragPosition, 2500 * Time.deltaTime);
            yield return null;
        }

        _image.maskable = true;
        // Snaps to the exact slot position once the vectors count as equal.
        transform.position = startDragPosition;
        transform.SetParent(_startParent);
        _image.raycastTarget = true;

        InterfaceController.Instance.Panels.Inventory.NotifyAboutAddingToInventory(false);
    }
    #endregion


    #region ### NEW DRAGGING FAMILY ###
    /// <summary>
    /// Initialise icon dragging system
    /// </summary>
    protected void StartDragging()
    {
        InterfaceController.Instance.Panels.Inventory.NotifyAboutAddingToInventory(true);

        // Unmasked so the icon stays visible outside the inventory's mask while dragged.
        _image.maskable = false;
        _startParent = transform.parent;

        _isDragging = true;
        CursorManager.Instance.ShowCursor(CURSORTYPE.NULL);
        // Moved onto the resizable canvas so the icon is drawn and moved freely above the
        // inventory.
        transform.SetParent(InterfaceController.Instance.GetResizableCanvas());
        // With the collider on, OnTriggerEnter2D and OnTriggerExit2D keep _intersections up to
        // date during the drag.
        _boxCollider2D.enabled = true;

        Scale(1);

        StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.take_item_from_inv);
        _dragCoroutine = StartCoroutine(DragDropHelpMethods.DragCoroutine(UpdateObjectPosition, CheckStopDrag, DRAGTYPE.DEFAULT));
    }

    protected void UpdateObjectPosition(DRAGTYPE dragType)
    {
        // The system cursor is hidden on every position update, and the icon takes its place.
        Cursor.visible = false;
        transform.position = DragDropHelpMethods.GetPointerPosition();
    }
    #endregion

    /// <summary>
    /// Highlight item visually 
    /// </summary>
    /// <param name="state">Highlighting state</param>
    public void HighlightItem(bool state, GameObject requester)
    {
        if (_optionalHighlighter == null)
        {
            Debug.LogWarning("You are trying to highlight " + gameObject.name + " in inventory, but there is no reference in inventory_slot.prefab");
            return;
        }

        if (state)
        {
            // Each request switches the highlighter on, even when it is already on.
            _highlightRequests.Add(requester);
            _optionalHighlighter.SetActive(state);
        }
        else
        {
            // The highlighter turns off only when the last request has been removed.
            _highlightRequests.Remove(requester);
            if (_highlightRequests.Count == 0)
            {
                _optionalHighlighter.SetActive(state);
            }
        }
        
    }
}
