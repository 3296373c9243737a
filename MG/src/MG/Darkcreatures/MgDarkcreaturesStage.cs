/*
 * Runs the monster stage with a fill bar. Each destroyed monster adds one to ScaleValue, and each
 * monster that gets through removes one and flashes the damage images. When ScaleValue reaches
 * _destroyCountToWin, the stage stops the monsters and the drag and reports completion. Init
 * connects to the controller's events and starts both spawning and dragging. A reset hides the
 * stage by sending the monsters back and shows it by restarting spawning. Skip fills the bar and
 * waits for the monsters to return before it checks for a win.
 */
using System;
using System.Collections;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;

namespace MG.Darkcreatures
{
    public class MgDarkcreaturesStage : AMgStageController<MgDarkcreaturesStage.State>
    {
        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        /// <summary>
        /// The bar fill is ScaleValue / _destroyCountToWin; for example, a target of 10 with
        /// ScaleValue 4 fills 0.4.
        /// </summary>
        [SerializeField] private float _destroyCountToWin;
        [SerializeField] private Image _scale;
        [SerializeField] private CanvasGroup _damageImages;
        [SerializeField] private MgDarkcreaturesMonstersController _monsterController;
        [SerializeField] private MgDarkcreaturesDragable _dragable;
        [SerializeField] private AudioClip _onPassedSound;

        public override void Init()
        {
            _monsterController.OnMonsterDestroy += OnMonsterDestroy;
            _monsterController.OnMonsterPassed += OnMonsterPassed;
            _monsterController.StartMonsters(_dragable.GetComponent<BoxCollider2D>());
            _dragable.StartDrag();
        }

        public override IMgStageState GetDefaultState()
        {
            return new State { ScaleValue = 0 };
        }

        public override void UpdateState(State state)
        {
            _state = state;
            _scale.fillAmount = _state.ScaleValue / _destroyCountToWin;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (!isVisible)
            {
                _scale.DOFillAmount(0, 0.3f);

                // onComplete runs only after every returning monster has been destroyed.
                _monsterController.ReturnMonsters(() => onComplete?.Invoke());
            }
            else
            {
                // Only spawning restarts here; the drag keeps running from Init, because only Win
                // stops it.
                _monsterController.StartMonsters(_dragable.GetComponent<BoxCollider2D>());
                onComplete?.Invoke();
            }
        }

        public override bool CheckWin()
        {
            return _state.ScaleValue >= _destroyCountToWin;
        }

        public override IEnumerator Skip(bool isChained)
        {
            _state.ScaleValue = _destroyCountToWin;
            // The lock is held until the monsters are back, and is released in the ReturnMonsters
            // callback.
            LockController.Instance.Lock(this);
            _scale.DOFillAmount(_state.ScaleValue / _destroyCountToWin, 0.3f);
            _monsterController.ReturnMonsters(() =>
            {
                LockController.Instance.UnLock(this);
                if (CheckWin()) Win();
            });
            yield return null;
        }

        private void Win()
        {
            _monsterController.StopMonsters();
            OnStageCompleted?.Invoke();
            _dragable.StopDrag();
        }

        private void OnMonsterDestroy()
        {
            // The value is capped at the target; with a target of 10, 9 becomes 10 and 10 stays
            // 10.
            _state.ScaleValue = _state.ScaleValue < _destroyCountToWin ? _state.ScaleValue + 1 : _destroyCountToWin;
            OnScaleValueChanged();
        }

        private void OnMonsterPassed()
        {
            if (_onPassedSound != null)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onPassedSound, false, 1, 1);
            }
            _damageImages.DOFade(1, 0.2f).OnComplete(() => _damageImages.DOFade(0, 0.5f));
            // The value never drops below 0.
            _state.ScaleValue = _state.ScaleValue > 0 ? _state.ScaleValue - 1 : 0;
            OnScaleValueChanged();
        }

        private void OnScaleValueChanged()
        {
            // DOKill drops any running fill tween along with its OnComplete, so when changes come
            // quickly only the last tween reports the state and checks for a win.
            _scale.DOKill();
            _scale.DOFillAmount(_state.ScaleValue / _destroyCountToWin, 0.3f).OnComplete(() =>
            {
                // The state is reported only once the fill animation has finished.
                OnStateUpdate?.Invoke(_state);
                if (CheckWin()) Win();
            });
        }

        public class State : IMgStageState
        {
            public float ScaleValue;
        }
    }
}
