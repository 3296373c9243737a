/*
 * An archive piece lives inside a container object. Dragging lifts it to the container's parent
 * and hides the container. A correct drop puts it back, shows its drawings on the paper and hides
 * the container again. A wrong drop makes the container visible again after the snap-back and
 * reparents the piece into it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PuzzleHolmesarchive : PuzzleSpriteRenderer
{
    [SerializeField] private List<GameObject> _objectsOnPaper;
    public List<GameObject> ObjectsOnPaper => _objectsOnPaper;

    protected override void BeginDrag()
    {
        base.BeginDrag();

        transform.SetParent(_startParent.parent);
        _startParent.gameObject.SetActive(false);
    }

    protected override void ProcessCorrectDrop()
    {
        transform.SetParent(_startParent);
        foreach (var objectOnPaper in _objectsOnPaper)
        {
            objectOnPaper.SetActive(true);
        }
        base.ProcessCorrectDrop();
        transform.parent.gameObject.SetActive(false);
    }

    protected override IEnumerator WrongDropCoroutine()
    {
        yield return base.WrongDropCoroutine();
        _startParent.gameObject.SetActive(true);
        transform.SetParent(_startParent);
    }
}
