/*
 * Handles the release of a draggable item in the evil princess puzzle. The first free drop zone
 * among the current intersections becomes its parent; if there is none, it returns to the parent
 * recorded by Init. In both cases it is centred and its scale reset. OnDropEnd then reports the
 * zone, or null.
 */
using System;
using UnityEngine;

public class MmgEvilPrincessDraggableObject : DragObjectBase
{
    private Transform _startParent;

    public event Action<MmgEvilPrincessDraggableObject, MmgEvilPrincessDropZone> OnDropEnd;
    
    public void Init()
    {
        _startParent = transform.parent;
    }
    
    public override void CheckBehavior()
    {
        for (int i = 0; i < _intersections.Count; i++)
        {
            MmgEvilPrincessDropZone dropZone = _intersections[i].GetComponent<MmgEvilPrincessDropZone>();

            if (dropZone && dropZone.isFree)
            {
                UpdateParent(dropZone.transform);
                OnDropEnd?.Invoke(this, dropZone);
                return;
            }

        }

        OnDropEnd?.Invoke(this, null);
        UpdateParent();
    }

    public void UpdateParent(Transform parent = null)
    {
        if (parent == null)
        {
            transform.SetParent(_startParent);
        }
        else
        {
            transform.SetParent(parent);
        }

        transform.localPosition = Vector2.zero;
        transform.localScale = new Vector3(1, 1, 1);
    }
}
