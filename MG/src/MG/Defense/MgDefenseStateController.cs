/*
 * Holds a stage state as an integer array and a stage number, exposed through plain get and set
 * properties; the setter stores the given array reference as is.
 */
using DG.Tweening;
using MG.Base;
using UnityEngine;

namespace MG.Defense
{
    public class MgDefenseStateController
    {
        private int[] _state;
        private int _stage;

        public int[] State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }

        public int Stage
        {
            get
            {
                return _stage;
            }
            set
            {
                _stage = value;
            }
        }
    }
}
