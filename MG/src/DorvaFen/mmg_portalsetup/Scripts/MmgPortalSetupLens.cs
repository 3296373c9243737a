/*
 * Lens component for a portal-setup puzzle that forwards clicks and switches its ray and light
 * objects on or off. The caller tracks rotation in LensInfo and then calls CheckCurrentAngle,
 * which shows only the reflected ray whose RayGroup angle matches CurrentAngle. RayGroup pairs an
 * angle with the object to show at that angle.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace DorvaFen.mmg_portalsetup.Scripts
{
    [System.Serializable]
    public class LensInfo
    {
        public int StartAngle { get; set; } 
        public int CurrentAngle { get; set; }
    }

    [System.Serializable]
    public class RayGroup
    {
        [SerializeField] private int _angle;
        [SerializeField] private GameObject _reflectedRay;

        public int GetAngle => _angle;
        public GameObject GetReflectedRay => _reflectedRay;
    }
    
    public class MmgPortalSetupLens : PointerEventsHandler
    {
        [SerializeField] private Transform _rotationPoint;
        [SerializeField] private GameObject _fallingRay;
        [SerializeField] private GameObject _reflectedRay;
        [SerializeField] private GameObject _dark;
        [SerializeField] private GameObject _lightAdd;
        [SerializeField] private RayGroup[] _rayGroups;
        
        public RayGroup[] GetRayGroups => _rayGroups;
        public Transform GetRotationPoint => _rotationPoint;
        /// <summary>
        /// Created per instance so CheckCurrentAngle can read CurrentAngle, 0 by default, before
        /// any caller assigns a new LensInfo.
        /// </summary>
        public LensInfo LensInfo { get; set; } = new LensInfo();
        
        public System.Action OnLensClick;
        
        public override void OnPointerClick(PointerEventData eventData)
        {
            // Clicks go only to OnLensClick; the base handler is not called here.
            OnLensClick?.Invoke();
        }

        public void SetFallingRayState(bool state)
        {
            // A lens may lack its falling ray, reflected ray or dark object; a missing one turns
            // the matching setter into a no-op.
            if (_fallingRay == null)
            {
                return;
            }

            _fallingRay.SetActive(state);
        }

        public void SetReflectedRayState(bool state)
        {
            if (_reflectedRay == null)
            {
                return;
            }

            _reflectedRay.SetActive(state);
        }

        public void SetLightState(bool isLight)
        {
            if (_dark == null)
            {
                return;
            }

            // Dark and light-add are kept opposite: isLight true hides the dark overlay and shows
            // the light addition.
            _dark.SetActive(!isLight);
            _lightAdd.SetActive(isLight);
        }

        public void CheckCurrentAngle()
        {
            if (_rayGroups.Length == 0)
            {
                return;
            }
            
            foreach (RayGroup rayGroup in _rayGroups)
            {
                // Example: with CurrentAngle 90 and groups at 0 and 90, only the 90 group's ray
                // turns on, and only if the lens has no falling ray or that ray's own active flag
                // is set; activeSelf ignores the parent's state.
                rayGroup.GetReflectedRay.SetActive(rayGroup.GetAngle == LensInfo.CurrentAngle
                                                   && (_fallingRay == null || _fallingRay.activeSelf));
            }
        }
    }
}
