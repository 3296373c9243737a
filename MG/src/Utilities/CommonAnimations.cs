/*
 * Builds a DOTween sequence that swaps two transforms' world positions over the duration while
 * each swells to 1.1 scale and then shrinks back to 1.
 */
using DG.Tweening;
using UnityEngine;


namespace Utilities
{
public static class CommonAnimations
{
  public static Sequence GetSwapItemsSequence(Transform itemA,
    Transform itemB, float duration = 0.5f)
  {
    var sequence = DOTween.Sequence();

    var scaleDuration = duration / 2f;

    // tween from posA to posB 
    var posA = itemA.transform.position;
    var posB = itemB.transform.position;

    sequence.Append(itemA.transform.DOMove(posB, duration))
      .Join(itemB.transform.DOMove(posA, duration));

    sequence.Join(itemA.transform.DOScale(1.1f, scaleDuration));
    sequence.Join(itemB.transform.DOScale(1.1f, scaleDuration));


    // The Insert, with the Join after it, starts both shrinks at the halfway mark: at the default
    // 0.5 s, growth runs 0 to 0.25 s and shrinking 0.25 to 0.5 s.
    sequence.Insert(scaleDuration, itemB.transform.DOScale(1, scaleDuration));
    sequence.Join(itemA.transform.DOScale(1f, scaleDuration));

    return sequence;
  }
}
}
