/*
 * Runs a picture-assembly stage. Clicking a small button slides its big picture part down into the
 * scene, or back up out of view, and the stage is won when every part is shown in the configured
 * order. The state holds the revealed part indices in click order plus the rope height. Init
 * caches each part's scene and hidden Y and wires the buttons, UpdateState applies a saved state
 * instantly, and clicks animate with tweens under the lock controller before publishing the state.
 * SetVisibleForReset and Skip replay the same moves as animations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MG.Lanbevan
{
    public class MgLanbevanStage : AMgStageController<MgLanbevanStage.State>
    {
        /// <summary>
        /// Vertical limits handed to the rope in Init; MinRopeY is also the default rope height and
        /// the height SetVisibleForReset treats as already down.
        /// </summary>
        [Serializable]
        public struct YValues
        {
            public float MinRopeY;
            public float MaxRopeY;
            public float MinMiniPartsY;
            public float MaxMiniPartsY;
        }

        /// <summary>
        /// One picture piece: the button that toggles it and the transform that slides; both Y
        /// positions are computed in Init rather than serialized.
        /// </summary>
        [Serializable]
        public class Part
        {
            public Button SmallPart;
            public Transform BigPart;

            /// <summary>
            /// May be left null; every use checks for null before fading it.
            /// </summary>
            public Image OptionalAdditionalEffect;

            [NonSerialized] public float SceneYPosition;
            [NonSerialized] public float HiddenYPosition;
        }

        /// <summary>
        /// PartsOrder lists part indices in the order they were revealed, so its last entry is
        /// drawn on top; RopeY is the last stored rope height.
        /// </summary>
        public class State : IMgStageState
        {
            public List<int> PartsOrder;
            public float RopeY;
        }

        /// <summary>
        /// The array index is the part's id, and the only winning PartsOrder is 0, 1, ...,
        /// Length-1.
        /// </summary>
        [SerializeField] private Part[] _partsInWinOrder;

        [SerializeField]
        [Header("Drag Objects And Positions")]
        private MgLanbevanRope _rope;

        [SerializeField] private Transform _miniParts;
        [SerializeField] private YValues _yValues;

        [SerializeField]
        [Header("Sounds")]
        private AudioClip _onRopeClickSound;

        [SerializeField] private AudioClip _onPictureClickSound;
        [SerializeField] private AudioClip[] _onBigPictureMoveSounds;

        [SerializeField] private float _moveTime = 0.8f;
        /// <summary>
        /// Added to a part's scene Y to get its hidden Y; with the default 630, a part resting at y
        /// = -100 hides at 530.
        /// </summary>
        [SerializeField] private float _partsYOffset = 630f;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        /// <summary>
        /// Given an empty handler here; nothing in this class raises it.
        /// </summary>
        public override event Action OnStageFailed = () => { };

        /// <summary>
        /// Must run before UpdateState, because the scene and hidden Y values read there are
        /// captured here from the big parts' current local positions.
        /// </summary>
        public override void Init()
        {
            _rope.Init(this, _miniParts, _yValues, _onRopeClickSound);

            for (int part = 0; part < _partsInWinOrder.Length; part++)
            {
                _partsInWinOrder[part].SceneYPosition = _partsInWinOrder[part].BigPart.localPosition.y;
                
                _partsInWinOrder[part].HiddenYPosition = _partsInWinOrder[part].BigPart.localPosition.y + _partsYOffset;
                
                // Copied each iteration so every listener captures its own index instead of the
                // shared loop variable.
                int id = part;
                _partsInWinOrder[part].SmallPart.onClick.AddListener(() => OnSmallPartClick(id));
            }
        }

        public override IMgStageState GetDefaultState() =>
            new State { PartsOrder = new List<int>(), RopeY = _yValues.MinRopeY };

        /// <summary>
        /// Applies a state without animation. Parts missing from PartsOrder jump to hidden Y with a
        /// transparent effect. Revealed parts get a sibling index equal to their position in
        /// PartsOrder and jump to scene Y with an opaque effect.
        /// </summary>
        public override void UpdateState(State state)
        {
            _state = state;
            _rope.SetPosition(_state.RopeY);
            for (int i = 0; i < _partsInWinOrder.Length; i++)
            {
                if (!_state.PartsOrder.Contains(i))
                {
                    _partsInWinOrder[i].BigPart.localPosition =
                        new Vector2(_partsInWinOrder[i].BigPart.localPosition.x,
                            _partsInWinOrder[i].HiddenYPosition);

                    UpdateOptionalAdditionalEffect(_partsInWinOrder[i].OptionalAdditionalEffect, 0);
                }
            }

            for (int i = 0; i < _state.PartsOrder.Count; i++)
            {
                Part part = _partsInWinOrder[_state.PartsOrder[i]];
                // Example: PartsOrder [2, 0] gives part 2 sibling index 0 and part 0 index 1, so
                // the part revealed later draws above.
                part.BigPart.SetSiblingIndex(i);
                part.BigPart.localPosition =
                    new Vector2(part.BigPart.localPosition.x, part.SceneYPosition);

                UpdateOptionalAdditionalEffect(part.OptionalAdditionalEffect, 1);
            }
        }

        private void UpdateOptionalAdditionalEffect(Image OptionalAdditionalEffect, float newAlpha)
        {
            if (OptionalAdditionalEffect != null)
            {
                OptionalAdditionalEffect.color = new Color(1f, 1f, 1f, newAlpha);
            }
        }

        /// <summary>
        /// Showing has nothing to animate and completes at once. Hiding slides revealed parts up
        /// and fades their effects, but onComplete fires when the rope reset ends, not the part
        /// moves. _state is left unchanged.
        /// </summary>
        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (isVisible)
            {
                onComplete?.Invoke();
                return;
            }

            bool isPartsHidden = _state.PartsOrder.Count == 0;
            bool isRopeDown = _state.RopeY == _yValues.MinRopeY;

            if (isPartsHidden && isRopeDown)
            {
                onComplete?.Invoke();
                return;
            }

            for (int i = 0; i < _state.PartsOrder.Count; i++)
            {
                var part = _partsInWinOrder[_state.PartsOrder[i]];
                if (part.OptionalAdditionalEffect != null)
                {
                    part.OptionalAdditionalEffect.DOFade(0f, _moveTime / 2);
                }

                MoveBigPart(part.BigPart, part.HiddenYPosition);
            }

            _rope.ResetPosition(_moveTime, () => { onComplete?.Invoke(); });
        }

        /// <summary>
        /// Example with three parts: [0, 1, 2] wins, while [0, 2, 1] or [0, 1] fail.
        /// </summary>
        public override bool CheckWin()
        {
            if (_state.PartsOrder.Count != _partsInWinOrder.Length)
                return false;

            for (int part = 0; part < _state.PartsOrder.Count; part++)
            {
                if (_state.PartsOrder[part] != part)
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Writes and publishes the winning order first, then hides everything and waits one move
        /// time. It then reveals the parts one by one in win order, each waiting for its slide and
        /// effect fade before the next starts. isChained is not read.
        /// </summary>
        public override IEnumerator Skip(bool isChained)
        {
            bool readyForNextStep = false;
            // save parts order
            _state.PartsOrder = new List<int>();
            for (int i = 0; i < _partsInWinOrder.Length; i++)
            {
                _state.PartsOrder.Add(i);
            }

            OnStateUpdate?.Invoke(_state);

            SetVisibleForReset(false);

            yield return new WaitForSeconds(_moveTime);

            for (int i = 0; i < _partsInWinOrder.Length; i++)
            {
                // Reset for each part; the completion callback sets it, which releases the
                // WaitWhile below.
                readyForNextStep = false;
                Part part = _partsInWinOrder[i];
                // Moved last so each newly revealed part draws above the earlier ones, matching
                // the sibling order UpdateState gives the same PartsOrder.
                part.BigPart.SetAsLastSibling();
                MoveBigPart(part.BigPart, part.SceneYPosition, () =>
                {
                    if (part.OptionalAdditionalEffect != null)
                    {
                        part.OptionalAdditionalEffect.DOFade(1f, _moveTime / 2).OnComplete(() => readyForNextStep = true);
                    }
                    else
                    {
                        readyForNextStep = true;
                    }
                });
                yield return new WaitWhile(() => !readyForNextStep);
            }

            if (CheckWin())
            {
                OnStageCompleted?.Invoke();
            }
        }

        /// <summary>
        /// Toggles a part. An unrevealed part is appended to PartsOrder, slides in, then fades its
        /// effect in. A revealed part is removed, fades its effect out, then slides away. Input
        /// stays locked until the animation ends.
        /// </summary>
        private void OnSmallPartClick(int clickedPartIndex)
        {
            LockController.Instance.Lock(this);
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onPictureClickSound);

            int positionInState = _state.PartsOrder.IndexOf(clickedPartIndex);
            var isNotInState = positionInState == -1;

            // Runs only after all animation for this click; the state is changed at once but is
            // published, unlocked and checked for a win only here.
            void OnBigPartMoveComplete()
            {
                OnStateUpdate?.Invoke(_state);
                LockController.Instance.UnLock(this);

                if (CheckWin())
                {
                    OnStageCompleted?.Invoke();
                }
            }

            if (isNotInState)
            {
                _partsInWinOrder[clickedPartIndex].BigPart.SetAsLastSibling();
                _state.PartsOrder.Add(clickedPartIndex);
                MoveBigPart(_partsInWinOrder[clickedPartIndex].BigPart,
                    _partsInWinOrder[clickedPartIndex].SceneYPosition,
                    () =>
                    {
                        if (_partsInWinOrder[clickedPartIndex].OptionalAdditionalEffect != null)
                        {
                            _partsInWinOrder[clickedPartIndex].OptionalAdditionalEffect
                                .DOFade(1f, _moveTime / 2).OnComplete(OnBigPartMoveComplete);
                        }
                        else
                        {
                            OnBigPartMoveComplete();
                        }
                    });
            }
            else
            {
                // Removal can come from the middle: clicking part 0 with [1, 0, 2] leaves [1, 2].
                _state.PartsOrder.RemoveAt(positionInState);
                if (_partsInWinOrder[clickedPartIndex].OptionalAdditionalEffect != null)
                {
                    _partsInWinOrder[clickedPartIndex].OptionalAdditionalEffect
                        .DOFade(0f, _moveTime / 2).OnComplete(() =>
                        {
                            MoveBigPart(_partsInWinOrder[clickedPartIndex].BigPart,
                                _partsInWinOrder[clickedPartIndex].HiddenYPosition,
                                OnBigPartMoveComplete);
                        });
                }
                else
                {
                    MoveBigPart(_partsInWinOrder[clickedPartIndex].BigPart,
                        _partsInWinOrder[clickedPartIndex].HiddenYPosition,
                        OnBigPartMoveComplete);
                }
            }
        }

        /// <summary>
        /// Plays one random sound from the list, if any, then tweens the local Y over _moveTime;
        /// the int overload of Range excludes its upper bound, so the index stays in range.
        /// </summary>
        private void MoveBigPart(Transform bigPart, float newYPosition, Action onComplete = null)
        {
            if (_onBigPictureMoveSounds != null && _onBigPictureMoveSounds.Length > 0)
            {
                StaticInstance<AudioSystem>.Instance.PlayEffectSound(
                    _onBigPictureMoveSounds[UnityEngine.Random.Range(0, _onBigPictureMoveSounds.Length)]);
            }

            bigPart.DOLocalMoveY(newYPosition, _moveTime).OnComplete(() => { onComplete?.Invoke(); });
        }

        /// <summary>
        /// Publishes the state immediately, unlike part clicks, which publish after their
        /// animation.
        /// </summary>
        public void SaveRopeYCoordinate(float newY)
        {
            _state.RopeY = newY;
            OnStateUpdate?.Invoke(_state);
        }

        /// <summary>
        /// Removes the click listeners added in Init.
        /// </summary>
        private void OnDestroy()
        {
            for (int part = 0; part < _partsInWinOrder.Length; part++)
            {
                _partsInWinOrder[part].SmallPart.onClick.RemoveAllListeners();
            }
        }
    }
}
