/*
 * Container indices for one swap item: where it began, where it is now and where it must end. Only
 * _currentIndex carries SerializeField; the stage sets the other two in GetDefaultState.
 */
using System;
using UnityEngine;

namespace DorvaFen.mmg_suitcaselock.Scripts
{
    [Serializable]
    public class SwapItemInfo
    {
        private int _correctIndex;
        
        private int _startIndex;
        
        [SerializeField] private int _currentIndex;
        
        public int CorrectIndex
        {
            get => _correctIndex;
            set => _correctIndex = value;
        }
        
        public int StartIndex
        {
            get => _startIndex;
            set => _startIndex = value;
        }

        public int CurrentIndex
        {
            get => _currentIndex;
            set => _currentIndex = value;
        }

    }
}
