/*
 * Serializable bundle of inspector-set data for one lens: the lens component, the angle counted as
 * correct, the lit-flower image and an array of rotation angles, each exposed through a read-only
 * getter.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DorvaFen.mmg_portalsetup.Scripts
{
    [Serializable]
    public class LensGroup
    {
        [SerializeField] private MmgPortalSetupLens _lens;
        [SerializeField] private int _correctAngle;
        [SerializeField] private Image _flowerLit;
        [SerializeField] private int[] _rotationAngles;
        
        public MmgPortalSetupLens GetLens => _lens;
        public int GetCorrectAngle => _correctAngle;
        public Image GetFlowerLit => _flowerLit;
        public int[] GetRotationAngles => _rotationAngles;
    }
}
