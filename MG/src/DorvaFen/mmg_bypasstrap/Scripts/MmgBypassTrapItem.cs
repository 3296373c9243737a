/*
 * A clickable trap hole that reports clicks to its stage through OnClick and can play a spike
 * thrust. SetState toggles both its raycast target and its active-hole image, so a disabled hole
 * neither takes clicks nor shows as open.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DorvaFen.mmg_bypasstrap.Scripts
{
    public class MmgBypassTrapItem : PointerEventsHandler
    {
        public Action<MmgBypassTrapItem> OnClick;

        public bool IsCorrect => _isCorrect;

        /// <summary>
        /// Set in the scene; marks the one hole that wins the stage.
        /// </summary>
        [SerializeField] private bool _isCorrect = false;
        [SerializeField] private Image _spike = null;
        [SerializeField] private Image _holeActive = null;
        [SerializeField] private Transform _spikeTopPosition = null;
        [SerializeField] private EmptyGraphic _emptyGraphic = null;
        public override void OnPointerClick(PointerEventData eventData)
        {
            OnClick?.Invoke(this);
        }

        public void MakeSpikeAnimation(float tweenTime, Action onComplete = null)
        {
            // Disables the hole before the spike moves, so it takes no clicks during the
            // animation.
            SetState(false);
            // Two yoyo loops raise the spike to the top marker and bring it back, so onComplete
            // fires after twice tweenTime.
            _spike.transform.DOMove(_spikeTopPosition.position, tweenTime).SetLoops(2, LoopType.Yoyo).OnComplete(()=> 
            {
                onComplete?.Invoke();
            });
        }

        public void SetState(bool isActive)
        {
            _emptyGraphic.raycastTarget = isActive;
            _holeActive.gameObject.SetActive(isActive);
        }
    }
}
