using DG.Tweening;
using UnityEngine;

/// <summary>
/// Interface pop-up for the secret room: when a puzzle piece is collected it shows the pieces
/// found so far, fades in, holds, then fades out.
/// </summary>
public class SecretRoomSlotController : MonoBehaviour
{
    [SerializeField] private CanvasGroup _canvasGroup;
    /// <summary>
    /// One child per secret room piece, in the order of their ids.
    /// </summary>
    [SerializeField] private Transform _slots;
    [SerializeField] private float _holdTime = 2f;

    private Sequence _sequence;

    public void Init()
    {
        _canvasGroup.alpha = 0;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// previousCounterNumber is the found count minus one, so slots 0 to previousCounterNumber
    /// show as found.
    /// </summary>
    public void ShowSlot(int previousCounterNumber)
    {
        for (int i = 0; i < _slots.childCount; i++)
        {
            _slots.GetChild(i).gameObject.SetActive(i <= previousCounterNumber);
        }

        _sequence?.Kill();
        _canvasGroup.alpha = 0;
        gameObject.SetActive(true);
        _sequence = DOTween.Sequence();
        _sequence.Append(_canvasGroup.DOFade(1f, 0.5f)).AppendInterval(_holdTime).Append(_canvasGroup.DOFade(0f, 0.5f))
            .OnComplete(() => gameObject.SetActive(false));
    }
}
