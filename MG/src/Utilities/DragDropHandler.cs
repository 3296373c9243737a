/*
 * Tracks UI items that the pointer can drag onto slots. OnPointerDown picks a draggable item under
 * the pointer and runs a drag coroutine on Executor.Instance, which moves the item with the
 * pointer and calls CheckStopDrag when the drag ends. A drop near a slot snaps the item there and
 * moves that slot from the free list to the used list. Any other drop tweens the item back to its
 * default position and releases the slot it held. An item snapped to its own target slot stops
 * being draggable.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;


namespace Utilities
{
public class DragDropHandler<T> where T : class
{
  [Serializable]
  private class DragDropData
  {
    public T Data;
    public RectTransform Item;
    public RectTransform TargetSlot;

    [NonSerialized]
    public RectTransform UsedSlot;

    [NonSerialized]
    public Vector3 DefaultPosition;

    [NonSerialized]
    public bool IsDraggable;

    [NonSerialized]
    public Tween MoveTween;
  }

  public event Action<RectTransform, T> OnItemSnappedToSlot;

  public event Action OnDragBegin;
  public event Action OnDragEnd;

  /// <summary>
  /// A drop lands on a slot when the item's pivot is within this fraction of the slot's width; for
  /// a 100-wide slot that is 50 units.
  /// </summary>
  private float _slotSnapDistanceMultiplier = 0.5f;

  private List<DragDropData> _draggableItems;

  /// <summary>
  /// A slot held by an item moves from _freeSlots to _usedSlots, and FreeUsedSlot moves it back.
  /// </summary>
  private List<RectTransform> _freeSlots;

  private List<RectTransform> _usedSlots;

  private bool _canSnapToNontarget;
  private Vector3 _clickOffset;

  private DragDropData _dragItem;

  private Coroutine _dragCoroutine;

  public DragDropHandler(bool canSnapToNontarget = true)
  {
    _canSnapToNontarget = canSnapToNontarget;
    _draggableItems = new List<DragDropData>();
    _freeSlots = new List<RectTransform>();
    _usedSlots = new List<RectTransform>();
  }


  public void Clear()
  {
    _draggableItems.Clear();
    _freeSlots.Clear();
    _usedSlots.Clear();
    _dragItem = null;
  }

  public void AddItem(T data, RectTransform item, RectTransform targetSlot, Vector2 defaultPosition,
    bool isDraggable = true)
  {
    var dragDropData = new DragDropData()
    {
      Data = data,
      Item = item,
      TargetSlot = targetSlot,
      DefaultPosition = defaultPosition,
      IsDraggable = isDraggable,
    };

    _draggableItems.Add(dragDropData);

    if (targetSlot != null)
    {
      // Slots enter the lists only as an added item's target or through SetUsedSlot.
      _freeSlots.Add(targetSlot);
    }
  }

  public void SetDraggable(T data, bool isDraggable)
  {
    // The data must have been added with AddItem, since Find yields null otherwise.
    _draggableItems.Find(drag => drag.Data == data)
      .IsDraggable = isDraggable;
  }


  private void CheckStopDrag(DRAGTYPE dragType)
  {
    OnDragEnd?.Invoke();

    RectTransform snapTarget = null;

    // When any slot is allowed, the first free slot in range wins, in list order; otherwise only
    // the item's own target slot counts.
    if (_canSnapToNontarget)
    {
      foreach (var slot in _freeSlots)
      {
        if (IsInRadius(_dragItem.Item, slot))
        {
          snapTarget = slot;
          break;
        }
      }
    }
    else if (IsInRadius(_dragItem.Item, _dragItem.TargetSlot))
    {
      snapTarget = _dragItem.TargetSlot;
    }


    if (snapTarget != null)
    {
      SnapItemToSlot(_dragItem, snapTarget);
      Executor.Instance.StopCoroutine(_dragCoroutine);
      _dragItem = null;
    }
    else
    {
      // No slot was in range, so any slot the item held is released before it tweens home.
      FreeUsedSlot(_dragItem);

      Executor.Instance.StopCoroutine(_dragCoroutine);

      _dragItem.MoveTween = _dragItem.Item
        .DOMove(_dragItem.DefaultPosition, 0.25f);
      _dragItem = null;

      return;
    }
  }

  public virtual void OnPointerDown(PointerEventData eventData)
  {
    // Only one drag runs at a time; presses during a drag are ignored.
    if (_dragItem != null) return;

    var pos = Helpers.GetMouseWorldPosition();
    foreach (var drag in _draggableItems)
    {
      if (!drag.IsDraggable) continue;

      // The tween is killed for every draggable item the loop visits, not just the one hit, so
      // those items stop where they are.
      if (drag.MoveTween != null && drag.MoveTween.IsActive()) drag.MoveTween.Kill();

      var dist = pos - drag.Item.position;
      // The hit test is circular: the planar distance from the pointer to the item's pivot must be
      // at most half its rect width.
      if (((Vector2)dist).magnitude <= drag.Item.rect.width / 2f)
      {
        OnDragBegin?.Invoke();
        drag.Item.SetAsLastSibling();
        _dragItem = drag;
        // Keeping the grab offset stops the item from jumping so its pivot sits under the pointer.
        _clickOffset = pos - _dragItem.Item.position;

        _dragCoroutine = Executor.Instance.StartCoroutine(
          DragDropHelpMethods.DragCoroutine(UpdateObjectPosition, CheckStopDrag));

        break;
      }
    }
  }

  private void UpdateObjectPosition(DRAGTYPE obj)
  {
    if (_dragItem == null)
    {
      return;
    }

    var position = Helpers.GetMouseWorldPosition();
    _dragItem.Item.position = position - _clickOffset;
  }

  private bool IsInRadius(RectTransform item, RectTransform target)
  {
    if (target == null)
    {
      return false;
    }

    var dist = (target.position - item.position).magnitude;
    var range = target.rect.width * _slotSnapDistanceMultiplier;
    return dist <= range;
  }

  private void SnapItemToSlot(DragDropData item, RectTransform target,
    float moveTime = 0.25f)
  {
    item.MoveTween = item.Item.DOMove(target.position, moveTime);

    // Snapping to its own target locks the item, while another slot leaves it draggable.
    var stayOnTarget = item.TargetSlot == target;

    item.IsDraggable = !stayOnTarget;

    // Releasing the previous slot before claiming the new one lets an item move between slots
    // without leaving a stale entry in _usedSlots.
    FreeUsedSlot(item);
    item.UsedSlot = target;

    _freeSlots.Remove(target);
    _usedSlots.Add(target);

    OnItemSnappedToSlot?.Invoke(target, item.Data);
  }

  public void SnapItemToOriginalPosition(T item, float moveTime=0.25f)
  {
    var dragItem = GetDragDropItem(item);
    if (dragItem == null)
    {
      return;
    }

    dragItem.MoveTween = dragItem.Item.DOMove(dragItem.DefaultPosition, moveTime);
    // Returning home always re-enables dragging, even for an item that had been locked on its
    // target.
    dragItem.IsDraggable = true;

    FreeUsedSlot(dragItem);
  }


  /// <summary>
  /// Records a held slot without moving the item or raising OnItemSnappedToSlot.
  /// </summary>
  public void SetUsedSlot(T item, RectTransform slot)
  {
    var dragItem = GetDragDropItem(item);
    if (dragItem == null)
    {
      return;
    }

    dragItem.UsedSlot = slot;
    _freeSlots.Remove(slot);
    _usedSlots.Add(slot);
  }

  private DragDropData GetDragDropItem(T data)
  {
    var dragItem = _draggableItems.Find(i => i.Data == data);

    if (dragItem == null)
    {
      Debug.LogWarning("Tried to get drag drop item, not found");
    }

    return dragItem;
  }

  private void FreeUsedSlot(DragDropData item)
  {
    if (item.UsedSlot != null)
    {
      _freeSlots.Add(item.UsedSlot);
      _usedSlots.Remove(item.UsedSlot);
      item.UsedSlot = null;
    }
  }

  /// <summary>
  /// Each item that has a target is snapped and locked there, and OnItemSnappedToSlot fires once
  /// for each of them.
  /// </summary>
  public void SnapAllToTargets(float moveTime=0.5f)
  {
    foreach (var item in _draggableItems)
    {
      if (item.TargetSlot == null)
      {
        continue;
      }

      SnapItemToSlot(item, item.TargetSlot, moveTime);
    }
  }
}
}
