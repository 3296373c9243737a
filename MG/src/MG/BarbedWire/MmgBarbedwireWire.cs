/*
 * One wire of the barbed-wire puzzle, finished once all of its click zones are clicked. Init
 * resets the wire and its zones and subscribes to them. When the last zone reports, the wire marks
 * itself complete, fades out and raises OnComplete, which the stage uses to advance to the next
 * wire.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG.BarbedWire
{
    [RequireComponent(typeof(Image))]
    public class MmgBarbedwireWire : MonoBehaviour
    {
        [SerializeField] private MmgBarbedwireClickZone[] clickZones;
        [SerializeField] private OnEnableEvent onEnableEventAfterComplete;
        [SerializeField] private CanvasGroup _canvasGroup;
        
        public event Action<MmgBarbedwireWire> OnComplete;
        public bool IsComplete { get; private set; }

        public void Init()
        {
            IsComplete = false;
            foreach (MmgBarbedwireClickZone zone in clickZones)
            {
                zone.Init();
                zone.OnClicked += OnZoneClicked;
            }
            gameObject.SetActive(true);
            _canvasGroup.alpha = 1f;
        }

        /// <summary>
        /// Disables raycasts and fades over 0.25 s before deactivating the object; the stage's Skip
        /// waits longer than this.
        /// </summary>
        public void SetWireCompleted()
        {
            IsComplete = true;
            onEnableEventAfterComplete.gameObject.SetActive(true);
            SetInteractable(false);
            _canvasGroup.DOFade(0f,0.25f).OnComplete(() =>
            {
                gameObject.SetActive(false);
            });
        }

        private void OnZoneClicked()
        {
            if (clickZones.All(z => z.IsComplete))
            {
                SetWireCompleted();
                OnComplete?.Invoke(this);
            }
        }
        
        public void SetInteractable(bool isInteractable)
        {
            _canvasGroup.blocksRaycasts = isInteractable;
        }
    }
}
