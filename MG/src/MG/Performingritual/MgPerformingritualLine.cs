/*
 * Ties a typed line to the crystals it touches; DeleteCrystals asks each listed crystal to drop
 * this line, and a flag makes that happen once until ResetLine clears it.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MG.Performingritual
{
    public class MgPerformingritualLine : MonoBehaviour
    {
        [SerializeField]
        private int _type;
        [SerializeField]
        private List<MgPerformingritualCrystal> _crystals;

        private bool _hasBeenReset;

        public int Type { get { return _type; } private set { _type = value; } }
        public List<MgPerformingritualCrystal> Crystals { get { return _crystals; } set { _crystals = value; } }

        public void DeleteCrystals()
        {
            // Several crystals can call this for the same line in one pass, and the flag keeps the
            // detach from repeating.
            if (!_hasBeenReset)
            {
                _hasBeenReset = true;
                foreach (var crystal in _crystals)
                {
                    crystal.DeleteLine(this);
                }
            }
        }

        public void ResetLine()
        {
            _hasBeenReset = false;
        }
    }
}
