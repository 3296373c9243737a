/*
 * On press, tweens its local position to 50 times its up vector over one second, then tells the
 * manager the stage passed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class MmgGameWithGhostsFinalCard : MonoBehaviour, IPointerDownHandler
{
    [SerializeField] private MmgGameWithGhostsManager _setManager;

    public void OnPointerDown(PointerEventData eventData)
    {
        transform.DOLocalMove(transform.up * 50f, 1).OnComplete(() => { _setManager.MoveNextStage(true); });
    }
}
