/*
 * Holds a colored, typed sprite piece with a highlight ring, plus a press-scale effect and a
 * sorting-order nudge used while it moves.
 */
using UnityEngine;
using DG.Tweening;


public class MikePiece : MonoBehaviour
{
    [SerializeField] private SpriteRenderer _mainImage;

    [SerializeField] private MikePieceColor _setColor;

    [SerializeField] private MikePieceType _setType;

    [SerializeField] private SpriteRenderer _highlightRing;

    public MikePieceColor SetColor { get => _setColor; }

    public MikePieceType SetType { get => _setType; }

    public SpriteRenderer HighlightRing { get => _highlightRing; }

    private Vector3 _initialScale;


    private void Start()
    {
        _initialScale = transform.localScale;
    }

    public void ScaleEffect()
    {
        // Shrinks to 80% of the scale read in Start over 0.15 s, then grows back over another 0.15
        // s.
        transform.DOScale(_initialScale * 0.8f, 0.15f).SetEase(Ease.InOutSine).OnComplete(() =>
        {
            transform.DOScale(_initialScale, 0.15f).SetEase(Ease.InOutSine);
        });
    }

    public void MoveSortingOrder(bool increase)
    {
        // Callers pair a raise with a later lower, so the order returns to where it started.
        if (increase)
        {
            _mainImage.sortingOrder++;

        }
        else
        {
            _mainImage.sortingOrder--;
        }
    }


}
