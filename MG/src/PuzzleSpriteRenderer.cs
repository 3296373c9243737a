/*
 * Raises the sprite's sorting order to 150 during a drag so it draws above lower orders. The saved
 * order is restored after a correct drop or after the wrong-drop snap-back. Init caches the
 * SpriteRenderer and must run first.
 */
using System.Collections;
using UnityEngine;

public class PuzzleSpriteRenderer : APuzzleBase
{
    protected SpriteRenderer _selfSprite;
    protected int _startSortingOrder;

    public override void Init()
    {
        base.Init();
        _selfSprite = GetComponent<SpriteRenderer>();
    }

    protected override void BeginDrag()
    {
        _startSortingOrder = _selfSprite.sortingOrder;
        _selfSprite.sortingOrder = 150;
        base.BeginDrag();
    }

    protected override void ProcessCorrectDrop()
    {
        _selfSprite.sortingOrder = _startSortingOrder;
        base.ProcessCorrectDrop();
    }

    protected override IEnumerator WrongDropCoroutine()
    {
        yield return base.WrongDropCoroutine();
        _selfSprite.sortingOrder = _startSortingOrder;
    }
}
