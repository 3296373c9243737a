/*
 * Tracks whether one pumpkin is solved. It listens to its toggles and, after each change, counts
 * how many are on; exactly activeTogglesCountToWin lit toggles mark it completed. Each change
 * fades the light overlay and raises OnPumpkinStateChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace MG {
    // ReSharper disable once InconsistentNaming
    public class MmgEvilPumpkinsPumkin : MonoBehaviour {
        [SerializeField] private Image _addLight;
        [SerializeField] private List<MmgEvilPumpkinsToggle> toggles;
        [SerializeField] private int activeTogglesCountToWin;

        public event Action<MmgEvilPumpkinsPumkin> OnPumpkinStateChanged;

        private bool _isCompleted;
        
        public bool IsCompleted => _isCompleted;

        public void Init() {
            foreach (var toggle in toggles) {
                toggle.OnStateChanged += OnToggleStateChanged;
            }
        }

        private void OnToggleStateChanged(MmgEvilPumpkinsToggle obj) {
            // This is an exact count, not a minimum: with a target of 2, three lit toggles mark
            // the pumpkin as not completed.
            var isCompleted = toggles.Count(t => t.State) == activeTogglesCountToWin;
            SetState(isCompleted);
            OnPumpkinStateChanged?.Invoke(this);
        }

        public void SetState(bool isCompleted) {
            _isCompleted = isCompleted;

            // The light image is optional; it fades fully in or out over 0.25 seconds.
            if (_addLight) {
                _addLight.DOFade(isCompleted ? 1f : 0f, 0.25f);
            }
        }
    }
}
