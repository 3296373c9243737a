/*
 * Runs a light-chain puzzle over an ordered sequence of lens groups, where clicking a lens rotates
 * it. Light passes down the chain only while each lens in turn sits at its group's correct angle.
 * Init chooses once how every lens rotates: by the fixed _rotationAngle about its rotation point,
 * or through its group's list of angles. Each rotation stores the rounded z angle in the lens's
 * LensInfo and the matching State entry, publishes the state and calls CheckRotation.
 * CheckRotation lights the correct leading part of the chain, darkens the rest and raises
 * completion when the last lens is lit.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace DorvaFen.mmg_portalsetup.Scripts
{
    public class MmgPortalSetupStage : AMgStageController<MmgPortalSetupStage.State>
    {
        public class State : IMgStageState
        {
            public List<LensInfo> LensInfos { get; set; }
        }


        [SerializeField]
        private LensGroup[] _lensSequence;

        [SerializeField]
        private AudioClip _lensClick;

        [SerializeField]
        [Tooltip("If angle = 0 then Lens rotationAngles should be specified")]
        private int _rotationAngle;

        /// <summary>
        /// Fade time for the flowers after a click or skip; restoring state uses 0 for an instant
        /// update.
        /// </summary>
        private const float TWEEN_TIME = 0.8f;

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed;

        public override void Init()
        {
            for (int i = 0; i < _lensSequence.Length; i++)
            {
                // A per-iteration copy, so each click handler rotates its own lens rather than the
                // loop's final index.
                int index = i;

                if (_rotationAngle != 0)
                {
                    _lensSequence[i].GetLens.OnLensClick += () =>
                    {
                        MakeRotation(index);
                    };
                }
                else
                {
                    _lensSequence[i].GetLens.OnLensClick += () =>
                    {
                        MakeRotationToSpecifiedAngles(index);
                    };
                }
            }
        }

        public override void BeginStage(Action onComplete)
        {
            // When the stage starts already solved, every lens component is disabled.
            if (CheckWin())
            {
                foreach (var item in _lensSequence)
                {
                    item.GetLens.enabled = false;
                }
            }

            base.BeginStage(onComplete);
        }

        public override void EndStage(Action onComplete)
        {
            foreach (var item in _lensSequence)
            {
                item.GetLens.enabled = false;
            }

            base.EndStage(onComplete);
        }


        public override IMgStageState GetDefaultState()
        {
            State state = new State();
            state.LensInfos = new List<LensInfo>();

            for (int i = 0; i < _lensSequence.Length; i++)
            {
                // eulerAngles.z reads in the 0–360 range and is rounded, so a lens at -90° is
                // stored as 270 and one at 89.9999° as 90; correct angles are compared against
                // these integers.
                state.LensInfos.Add(new LensInfo
                {
                    StartAngle = Mathf.RoundToInt(_lensSequence[i].GetLens.transform.eulerAngles.z)
                });

                state.LensInfos[i].CurrentAngle = state.LensInfos[i].StartAngle;
            }            

            return state;
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete)
        {
            if (isVisible == false)
            {
                foreach (var lighterGroup in _lensSequence)
                {
                    // Hiding only turns the transforms back to StartAngle; LensInfo.CurrentAngle
                    // is left unchanged here.
                    lighterGroup.GetLens.transform.eulerAngles = new Vector3(0, 0, lighterGroup.GetLens.LensInfo.StartAngle);
                }
            }
            else
            {
                // isReset also hides the flowers of unlit lenses instantly.
                CheckRotation(0, true);
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }


        public override bool CheckWin()
        {
            return Array.Exists(_lensSequence, x => x.GetLens.LensInfo.CurrentAngle != x.GetCorrectAngle) == false;
        }

        public override IEnumerator Skip(bool isChained)
        {
            for (int i = 0; i < _lensSequence.Length; i++)
            {
                LensGroup currentLensGroup = _lensSequence[i];

                currentLensGroup.GetLens.LensInfo.CurrentAngle = currentLensGroup.GetCorrectAngle;
                // The LensInfo object itself goes into the state slot, so the lens and the state
                // share it from then on.
                _state.LensInfos[i] = currentLensGroup.GetLens.LensInfo;
                currentLensGroup.GetLens.transform.eulerAngles = new Vector3(0, 0, currentLensGroup.GetLens.LensInfo.CurrentAngle);
            }

            OnStateUpdate?.Invoke(_state);
            // The tweened check fades the flowers in and raises OnStageCompleted once the last
            // lens is lit.
            CheckRotation(TWEEN_TIME);
            yield return null;
        }

        public override void UpdateState(State state)
        {
            _state = state;
            SetLenses();
        }

        private void SetLenses()
        {
            for (int i = 0; i < _lensSequence.Length; i++)
            {
                LensGroup lensGroup = _lensSequence[i];

                lensGroup.GetLens.LensInfo = _state.LensInfos[i];
                lensGroup.GetLens.transform.eulerAngles = new Vector3(0, 0, lensGroup.GetLens.LensInfo.CurrentAngle);
                // Lenses already at their correct angle are disabled.
                lensGroup.GetLens.enabled = lensGroup.GetLens.LensInfo.CurrentAngle != lensGroup.GetCorrectAngle;
            }

            // Zero tween time applies the lit state instantly.
            CheckRotation(0);
        }

        private void MakeRotationToSpecifiedAngles(int index)
        {
            AudioSystem.Instance.PlayEffectSound(_lensClick);
            LensGroup lensGroup = _lensSequence[index];
            MmgPortalSetupLens lens = lensGroup.GetLens;

            // If the current angle is not in the list, FindIndex returns -1, which advances to
            // entry 0. For example, with angles [0, 90, 180], 90 moves to 180 and 180 wraps to 0.
            int indexToRotate = Array.FindIndex(lensGroup.GetRotationAngles, x => x == lens.LensInfo.CurrentAngle);

            if (indexToRotate < lensGroup.GetRotationAngles.Length - 1)
            {
                indexToRotate++;
            }
            else
            {
                indexToRotate = 0;
            }

            lens.transform.eulerAngles = new Vector3(0f, 0f, lensGroup.GetRotationAngles[indexToRotate]);
            // The angle is read back from the transform and rounded rather than copied from the
            // list, so it is stored in the same 0–360 form as the other readings.
            _state.LensInfos[index].CurrentAngle = _lensSequence[index].GetLens.LensInfo.CurrentAngle = Mathf.RoundToInt(lens.transform.eulerAngles.z);

            OnStateUpdate?.Invoke(_state);
            CheckRotation(TWEEN_TIME);
        }

        private void MakeRotation(int index)
        {
            AudioSystem.Instance.PlayEffectSound(_lensClick);

            MmgPortalSetupLens currentLens = _lensSequence[index].GetLens;
            Vector3 point = currentLens.GetRotationPoint.position;

            Transform rotationTransform = currentLens.transform;
            // RotateAround also orbits the position, so restoring point + distance (taken before
            // the turn) keeps the lens in place and only its rotation changes, by _rotationAngle.
            var distance = rotationTransform.position - point;
            rotationTransform.RotateAround(point, Vector3.forward, _rotationAngle);
            rotationTransform.position = point + distance;

            _state.LensInfos[index].CurrentAngle = _lensSequence[index].GetLens.LensInfo.CurrentAngle = Mathf.RoundToInt(_lensSequence[index].GetLens.transform.eulerAngles.z);
            OnStateUpdate?.Invoke(_state);
            CheckRotation(TWEEN_TIME);
        }

        /// <summary>
        /// Walks the chain from the first lens; tweenTime sets how long the flowers fade, and
        /// isReset hides the flowers of unlit lenses instantly.
        /// </summary>
        private void CheckRotation(float tweenTime, bool isReset = false)
        {
            for (int i = 0; i < _lensSequence.Length; i++)
            {
                // The first wrong lens turns off the rays and light for itself and every later
                // lens, then the walk stops, so nothing past a break in the chain can light.
                if (_lensSequence[i].GetLens.LensInfo.CurrentAngle != _lensSequence[i].GetCorrectAngle)
                {
                    for (int j = i; j < _lensSequence.Length; j++)
                    {
                        LensGroup lightGroupPrevious = _lensSequence[j];
                        lightGroupPrevious.GetLens.SetFallingRayState(false);
                        lightGroupPrevious.GetLens.SetReflectedRayState(false);
                        lightGroupPrevious.GetLens.SetLightState(false);

                        if (lightGroupPrevious.GetFlowerLit != null & isReset)
                        {
                            lightGroupPrevious.GetFlowerLit.DOFade(0, 0);
                        }

                        lightGroupPrevious.GetLens.CheckCurrentAngle();
                    }
                    break;
                }
                else
                {
                    LensGroup lightGroupCurrentAngle = _lensSequence[i];
                    lightGroupCurrentAngle.GetLens.SetFallingRayState(true);
                    lightGroupCurrentAngle.GetLens.SetReflectedRayState(true);
                    lightGroupCurrentAngle.GetLens.SetLightState(true);
                    lightGroupCurrentAngle.GetLens.CheckCurrentAngle();

                    // Only the furthest lit lens keeps its reflected ray, because the lens before
                    // it turns its own off. For example, with three lenses where only the third is
                    // wrong, lenses 0 and 1 light, lens 0 loses its reflected ray, lens 2 stays
                    // dark and no completion is raised.
                    if (i - 1 >= 0)
                    {
                        _lensSequence[i - 1].GetLens.SetReflectedRayState(false);
                    }

                    bool isLastLens = i == _lensSequence.Length - 1;

                    if (lightGroupCurrentAngle.GetFlowerLit != null)
                    {
                        // The lock is held until the flower fade finishes, and when that flower
                        // belongs to the last lens, completion waits for the fade.
                        LockController.Instance.Lock(this);

                        lightGroupCurrentAngle.GetFlowerLit.DOFade(1, tweenTime)
                            .OnComplete(() =>
                            {
                                LockController.Instance.UnLock(this);
                                if (isLastLens)
                                {
                                    OnStageCompleted?.Invoke();
                                }
                            });
                    }
                    else if (isLastLens)
                    {
                        // Completion is raised once, when the last lens in the chain is lit.
                        OnStageCompleted?.Invoke();
                    }
                }
            }
        }
    }
}
