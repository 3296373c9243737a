/*
 * A clickable zone of a wire: Init hides its completion object, clears IsComplete and hooks the
 * button; a click shows that object, sets IsComplete and raises OnClicked for the owning wire.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MG.BarbedWire
{
    [RequireComponent(typeof(Button))]
    public class MmgBarbedwireClickZone : MonoBehaviour
    {
        [SerializeField] private GameObject completeGO;

        private Button button;

        public event Action OnClicked;
        public bool IsComplete { get; private set; }
        
        public void Init()
        {
            completeGO.SetActive(false);
            IsComplete = false;
            button = GetComponent<Button>();
            button.onClick.AddListener(OnClick);
        }

        private void OnClick()
        {
            completeGO.SetActive(true);
            IsComplete = true;
            OnClicked?.Invoke();
        }
    }
}
