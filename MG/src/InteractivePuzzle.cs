/*
 * Controls a free-order puzzle and fades in every piece on enable. Each correct drop reported
 * through CheckPosition removes that piece and its slot from the lists, snaps the piece onto the
 * slot, and disables both components. The puzzle is won when both lists are empty.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class InteractivePuzzle : InteractiveManager, IPointerExitHandler
{
    [SerializeField] private List<DragObjectPuzzle> _puzzlePices;
    [SerializeField] private List<DropZonePuzzle> _puzzleSlots;

    protected override void OnEnable()
    {
        base.OnEnable();

        if (_puzzlePices.Count != _puzzleSlots.Count)
        {
            Debug.LogWarning("Count of puzzle pices not equal to count of puzzle slots.");
        }

        for (int i = 0; i < _puzzlePices.Count; i++)
        {
            _puzzlePices[i].Init();
        }
    }

    public void CheckPosition(DropZonePuzzle dropZone, DragObjectPuzzle dragObject)
    {
        // Removing placed pairs shrinks the serialized lists, so a later OnEnable re-initialises
        // only unplaced pieces and hints point only at remaining ones.
        _puzzlePices.RemoveAll(x => x == dragObject);
        _puzzleSlots.RemoveAll(x => x == dropZone);

        dragObject.transform.localPosition = dropZone.transform.localPosition;

        dragObject.enabled = false;
        dropZone.enabled = false;

        if (_puzzlePices.Count == 0 && _puzzleSlots.Count == 0)
        {
            _winAction.SetActive(true);
        }
    }

    public override List<GameObject> GetHintObject()
    {
        List<GameObject> hintObjects = new List<GameObject>();

        // Expects at least one unplaced piece and one unplaced slot, and returns the first of
        // each.
        hintObjects.Add(_puzzlePices[0].gameObject);
        hintObjects.Add(_puzzleSlots[0].gameObject);

        return hintObjects;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        BaseDragNDrop.ForceDrop();
    }
}
