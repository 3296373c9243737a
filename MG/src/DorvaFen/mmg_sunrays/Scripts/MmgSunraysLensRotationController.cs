/*
 * Rotates lenses by 90 degrees per click and keeps dependent lenses' rays in step with the lenses
 * they depend on. It also advances through an ordered list of turns, each of which lights a
 * flower. Init takes the lenses and the saved turn, restores flowers and angles, and subscribes
 * DoRotation to lens clicks. Each click runs DoRotation, then CheckRotation, then CheckTurn, and
 * raises OnRotation for the stage to save. _currentTurn only grows. A turn passes when its lens's
 * rounded z angle is in CorrectAngles, and one pass can chain into the next.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using Utilities;

namespace DorvaFen.mmg_sunrays.Scripts
{
    [Serializable]
    public class LensCondition
    {
        /// <summary>
        /// The dependent lens shows rays only while DependsOfLens's rounded angle is listed in
        /// DependsOfLensAngles.
        /// </summary>
        public MmgSunraysLens DependentLens;
        public MmgSunraysLens DependsOfLens;
        public List<int> DependsOfLensAngles;
    }

    [Serializable]
    public class TurnSequence
    {
        /// <summary>
        /// One step of the puzzle: the lens to check, its accepted angles and the two flower groups
        /// to swap.
        /// </summary>
        public MmgSunraysLens Lens;
        public List<int> CorrectAngles;
        public CanvasGroup FlowerDim;
        public CanvasGroup FlowerLit;
    }
    
    public class MmgSunraysLensRotationController : MonoBehaviour
    {
        [SerializeField] private List<LensCondition> _lensConditions;
        
        [SerializeField] private List<TurnSequence> _turnSequences;

        private const int _rotationAngle = 90;

        private const float _flowerFadeTime = .8f;
        
        private List<MmgSunraysLens> _lenses;

        /// <summary>
        /// Index of the next turn to pass; equal to the turn count once all are done.
        /// </summary>
        private int _currentTurn;
        
        public event Action OnRotation;

        public List<TurnSequence> GetTurnSequences => _turnSequences;
        public int GetCurrentTurn => _currentTurn;
        public float GetFlowerFadeTime => _flowerFadeTime;
        
        public void Init(List<MmgSunraysLens> lenses, int currentTurn)
        {
            _currentTurn = currentTurn;
            _lenses = lenses;
            
            // Expects currentTurn to be no greater than the number of turn sequences.
            CheckTurnAtStart();

            foreach (var lens in _lenses)
            {
                lens.SetAngle(lens.GetLensInfo.CurrentAngle);
            }

            for (int i = 0; i < _turnSequences.Count; i++)
            {
                _turnSequences[i].FlowerDim.gameObject.SetActive(i >= currentTurn);
                // Earlier flowers stay lit here, matching what CheckTurnAtStart lit.
                _turnSequences[i].FlowerLit.gameObject.SetActive(i < currentTurn);
            }

            foreach (var lens in _lenses)
            {
                // A lens with exactly one handler is taken as subscribed by an earlier Init;
                // returning leaves the remaining lenses alone, so repeat calls add no second
                // DoRotation.
                if (lens.GetSubscribersCount() == 1)
                {
                    return;
                }
                
                lens.OnLensClick += DoRotation;
            }
        }
        
        public void ActivateFlower(TurnSequence currentTurnSequence)
        {
            // Dim fades out and lit fades in over the same time, and each group's active flag is
            // set only when its fade ends.
            currentTurnSequence.FlowerDim.DOFade(0, _flowerFadeTime).OnComplete(() =>
            {
               currentTurnSequence.FlowerDim.gameObject.SetActive(false);
            });
            currentTurnSequence.FlowerLit.DOFade(1, _flowerFadeTime).OnComplete(() =>
            {
                currentTurnSequence.FlowerLit.gameObject.SetActive(true);
            });
        }

        private void DoRotation(MmgSunraysLens currentLens)
        {
            var rotationPoint = currentLens.GetRotationPoint.position;
            var currentTransform = currentLens.transform;
            var differenceVector = currentTransform.position - rotationPoint;
            // RotateAround also moves the lens around the point; restoring the stored offset puts
            // it back, so only the 90-degree turn remains.
            currentTransform.RotateAround(rotationPoint, Vector3.forward, _rotationAngle);
            currentTransform.position = rotationPoint + differenceVector;
            // Rounding removes float drift, e.g. 89.99997 becomes 90, so angles compare with the
            // integer lists.
            CheckRotation(currentLens, Mathf.RoundToInt(currentTransform.eulerAngles.z));
            OnRotation?.Invoke();
        }

        private void CheckRotation(MmgSunraysLens currentLens, int angle)
        {
            currentLens.GetLensInfo.CurrentAngle = angle;
                
            // Find returns the first matching condition only.
            var dependentCheck = _lensConditions.Find(x => x.DependentLens == currentLens);
            var dependsOfCheck = _lensConditions.Find( x => x.DependsOfLens == currentLens);
            
            // Rotating a dependent lens refreshes its rays only while the other lens allows it;
            // returning skips CheckTurn, so such a rotation never advances a turn.
            if(dependentCheck != null)
            {
                var dependsOfLensAngle = Mathf.RoundToInt(dependentCheck.DependsOfLens.transform.eulerAngles.z);
                if (dependentCheck.DependsOfLensAngles.Contains(dependsOfLensAngle))
                {
                    currentLens.SetRaysState(angle);
                }
                return;
            }

            // Rotating the lens others depend on blocks or unblocks the dependent lens and updates
            // its rays, then falls through to update its own rays and check turns.
            if (dependsOfCheck != null)
            {
                var dependsOfLensAngle = Mathf.RoundToInt(currentLens.transform.eulerAngles.z);
                
                if (dependsOfCheck.DependsOfLensAngles.Contains(dependsOfLensAngle))
                {
                    var dependentAngle = Mathf.RoundToInt(dependsOfCheck.DependentLens.transform.eulerAngles.z);
                    dependsOfCheck.DependentLens.SetRaysState(dependentAngle);
                    dependsOfCheck.DependentLens.GetLensInfo.IsBlocked = false;
                }
                else
                {
                    dependsOfCheck.DependentLens.SetRaysState(0, true);
                    dependsOfCheck.DependentLens.GetLensInfo.IsBlocked = true;
                } 
            }
            
            currentLens.SetRaysState(angle);
            CheckTurn();
        }

        private void CheckTurnAtStart()
        {
            for (var i = 0; i < _currentTurn; i++)
            {
                _turnSequences[i].FlowerDim.gameObject.SetActive(false);
                _turnSequences[i].FlowerLit.gameObject.SetActive(true);
            }
        }
        
        private void CheckTurn()
        {
            // Snapshot used to detect whether this pass advanced a turn.
            var turn = _currentTurn;
            
            foreach (var lens in _lenses)
            {
                if (_currentTurn > _turnSequences.Count - 1)
                {
                    return;
                }

                var turnSequence = _turnSequences[_currentTurn];
                
                // Only the lens owned by the current turn is checked, and since _currentTurn can
                // grow inside the loop, a later lens in the list may pass the following turn in
                // the same pass.
                if(turnSequence.Lens != lens) continue;
                
                if (turnSequence.CorrectAngles.Contains(Mathf.RoundToInt(lens.transform.eulerAngles.z)))
                {
                    ActivateFlower(turnSequence);
                    _currentTurn++;
                }
            }
            
            // Rescans after progress so lenses earlier in the list can pass the new turn: with
            // turn 0 on lens B, turn 1 on lens A and list order A, B, the first pass passes turn 0
            // and the rescan passes turn 1.
            if(turn != _currentTurn)
                CheckTurn();
        }
    }
}
