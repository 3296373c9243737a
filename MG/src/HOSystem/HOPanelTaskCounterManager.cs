/*
 * Keeps the counter mode and target total in static state and broadcasts them to listeners such as
 * HOPanelTaskCounterController. InitCounter must run first for a stage: it stores the mode,
 * fetches the total from HOManager.CurrentHO, reports visibility and pushes a first value. Later
 * UpdateCounter calls reuse the stored mode and total.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sirenix.Utilities;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine.AddressableAssets;

namespace HOSystem
{
    public class HOPanelTaskCounterManager
    {
        #region Fields
        public static Action<bool> OnInitCounter;

        public static Action<int, int> OnUpdateCounter;
        
        private static HOPanelTaskCounterMode _hOPanelTaskCounterMode;

        private static int _totalCount;
        #endregion

        #region Methods

        public static void InitCounter(HOPanelTaskCounterMode hOPanelTaskCounterMode)
        {
            _hOPanelTaskCounterMode = hOPanelTaskCounterMode;
            
            // In OFF mode the total is not fetched and keeps its previous value, but it is not
            // sent, because UpdateCounter does nothing in that mode.
            if(_hOPanelTaskCounterMode == HOPanelTaskCounterMode.ONESTAGE)
                _totalCount = HOManager.CurrentHO.GetTotalValueForCounter(true);
            else if(_hOPanelTaskCounterMode == HOPanelTaskCounterMode.ALLSTAGES)
                _totalCount = HOManager.CurrentHO.GetTotalValueForCounter(false);
            
            OnInitCounter?.Invoke(_hOPanelTaskCounterMode != HOPanelTaskCounterMode.OFF);
            UpdateCounter();
        }

        public static void UpdateCounter()
        {
            if (_hOPanelTaskCounterMode != HOPanelTaskCounterMode.OFF)
            {
                // -1 is sent only if the mode matches none of the branches.
                int currentCount = -1;
            
                if(_hOPanelTaskCounterMode == HOPanelTaskCounterMode.ONESTAGE)
                    currentCount = HOManager.CurrentHO.GetCurrentValueForCounter(true);
                else if(_hOPanelTaskCounterMode == HOPanelTaskCounterMode.ALLSTAGES)
                    currentCount = HOManager.CurrentHO.GetCurrentValueForCounter(false);

                OnUpdateCounter?.Invoke(currentCount, _totalCount);
            }
        }
        #endregion
    }
}
