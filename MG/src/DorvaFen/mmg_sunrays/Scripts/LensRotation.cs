/*
 * Maps one lens angle in degrees to the ray objects shown at that angle.
 */
using System;
using UnityEngine;

namespace DorvaFen.mmg_sunrays.Scripts
{
    [Serializable]
    public class LensRotation
    {
        public int Angle;
        
        public GameObject _coreRay;
        
        public GameObject _reflectedRay;
    }
}
