/*
 * Reports the object's local z angle plus a designer-set offset, reduced with the float remainder
 * by 360.
 */
using UnityEngine;

namespace MG.SecretInformation
{
    public class MgSecretInformationItem : MonoBehaviour
    {
        [SerializeField]
        private float _baseRotation;

        public float Rotation => (gameObject.transform.localEulerAngles.z + _baseRotation) % 360; 
        public float BaseRotation => _baseRotation;
    }
}
