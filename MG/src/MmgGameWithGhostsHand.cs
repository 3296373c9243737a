/*
 * A hand sprite that tweens to a card's local position and then copies that position every frame,
 * so it moves with the card while the card jumps. ReturnToInitial stops the following with
 * StopAllCoroutines and tweens back to the position captured in Awake. OpenHand shows either the
 * open or the closed hand object.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Utilities;

public class MmgGameWithGhostsHand : MonoBehaviour
{
    [SerializeField] private GameObject _setHandOpen;
    [SerializeField] private GameObject _setHandClosed;
    
    private Vector3 _initialPosition;
    private int _initialOrder;

    public virtual void Awake()
    {
        _initialPosition = transform.localPosition;
    }

    public void ReturnToInitial(float moveTime)
    {
        StopAllCoroutines();
        transform.DOLocalMove(_initialPosition, moveTime);
    }

    public void SetCard(MmgGameWithGhostsCard setCard, float moveTime)
    {
        transform.DOLocalMove(setCard.transform.localPosition, moveTime).OnComplete(() => { StartCoroutine(FollowCoroutine(setCard)); });
    }

    private IEnumerator FollowCoroutine(MmgGameWithGhostsCard setCard)
    {
        while (true)
        {
            transform.localPosition = setCard.transform.localPosition;
            yield return null;
        }
    }

    public void OpenHand(bool state)
    {
        _setHandOpen.SetActive(state);
        _setHandClosed.SetActive(!state);
    }
}
