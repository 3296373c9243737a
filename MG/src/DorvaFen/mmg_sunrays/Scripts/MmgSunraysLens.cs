/*
 * Clickable lens that raises OnLensClick and shows the rays that match its current z rotation.
 * SetAngle applies the rotation and then the rays. A blocked lens hides every reflected ray, while
 * an unblocked one calls SetRaysState with the angle. SetRaysState looks for the LensRotation
 * whose Angle matches exactly. A match swaps the default core ray for that entry's core ray and
 * hides the other entries' rays. No match restores the default core ray and hides all entry rays.
 * Start applies the angle stored in the lens info.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DorvaFen.mmg_sunrays.Scripts
{
    public class MmgSunraysLens : PointerEventsHandler
    {
        [SerializeField] private Transform _rotationPoint;
        
        [SerializeField] private MmgSunraysLensInfo _lensInfo;
        
        [SerializeField] private List<LensRotation> _lensRotations;

        [SerializeField] private GameObject _coreRay;

        public event Action<MmgSunraysLens> OnLensClick;

        public MmgSunraysLensInfo GetLensInfo => _lensInfo;
        public List<LensRotation> GetLensRotations => _lensRotations;
        public Transform GetRotationPoint => _rotationPoint;
        public GameObject GetCoreRay => _coreRay;
        
        /// <summary>
        /// Null when no handler is attached, otherwise the handler count; the rotation controller
        /// uses it to avoid subscribing twice.
        /// </summary>
        public int? GetSubscribersCount()
        {
            return OnLensClick?.GetInvocationList().Length;
        }
        
        public override void OnPointerClick(PointerEventData eventData)
        {
            OnLensClick?.Invoke(this);
        }

        private void Start()
        {
            SetAngle(_lensInfo.CurrentAngle);
        }

        public void SetAngle(int angle)
        {
            // Only z changes; the other Euler components are kept.
            var newAngle = transform.eulerAngles;
            newAngle.z = angle;
            transform.eulerAngles = newAngle;

            if (_lensInfo.IsBlocked)
            {
                // The deactivate path hides reflected rays only, leaving core rays as they were.
                SetRaysState(0,true);
                return;
            }

            SetRaysState(angle);
        }

        public void SetRaysState(int angle, bool deactivateState = false)
        {
            if (deactivateState)
            {
                foreach (var ray in _lensRotations)
                {
                    ray._reflectedRay.SetActive(false);
                }
                return;
            }
                
            // With no configured rotations nothing is shown or hidden.
            if(_lensRotations.Count == 0)
                return;
            
            // Exact integer match, so Angle values must use the same form as the angle passed in.
            var rotation = _lensRotations.Find(x => x.Angle == angle);
            
            if (rotation != null)
            {
                // The default core ray is swapped only when both it and the entry's core ray
                // exist.
                if (_coreRay != null && rotation._coreRay != null)
                {
                    _coreRay.SetActive(false);
                    rotation._coreRay.SetActive(true);
                }
                
                rotation._reflectedRay.SetActive(true);
                var inactiveRotations = _lensRotations.FindAll(x => x.Angle != angle);
                foreach (var inactiveRotation in inactiveRotations)
                {
                    if (inactiveRotation._coreRay != null)
                    {
                        inactiveRotation._coreRay.SetActive(false);
                    }
                    inactiveRotation._reflectedRay.SetActive(false);
                }
            }
            else
            {
                if (_coreRay != null)
                {
                    _coreRay.SetActive(true);
                }

                foreach (var ray in _lensRotations)
                {
                    if (ray._coreRay != null)
                    {
                        ray._coreRay.SetActive(false);
                    }
                    
                    ray._reflectedRay.SetActive(false);
                }
            }
        }
    }
}
