/*
 * Serializable pairing of a swap item, the slot object that holds it at the start, and the index
 * of the slot where that item belongs.
 */
using System;
using UnityEngine;

namespace DorvaFen.mmg_suitcaselock.Scripts
{
    [Serializable]
    public class SwapItemContainer
    {
        [SerializeField] private MmgSuitcaseLockSwapItem _swapItem;
        
        [SerializeField] private GameObject _container;
        
        /// <summary>
        /// Index into the stage's container array; the stage copies it into the item's
        /// CorrectIndex.
        /// </summary>
        [SerializeField] private int _correctContainerIndex;

        public GameObject Container
        {
            get => _container;
            set => _container = value;
        }
        
        public MmgSuitcaseLockSwapItem GetSwapItem => _swapItem;

        public int CorrectIndex
        {
            get => _correctContainerIndex;
            set => _correctContainerIndex = value;
        }
    }
}
