/*
 * Shows or hides a task counter label and writes its text in response to the static events of
 * HOPanelTaskCounterManager, which this component subscribes to in Awake and leaves in OnDestroy.
 */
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
    public class HOPanelTaskCounterController : MonoBehaviour
    {
        #region Fields
        private CanvasGroup _canvasGroup;

        [SerializeField] 
        private TextMeshProUGUI _counterTextObject;
        #endregion
        
        #region UnityMethods
        void Awake()
        {
            // Read once here; if the object has no CanvasGroup, InitCounter only logs a warning.
            _canvasGroup = this.GetComponent<CanvasGroup>();
            
            HOPanelTaskCounterManager.OnInitCounter += InitCounter;
            HOPanelTaskCounterManager.OnUpdateCounter += UpdateCounter;
        }

        void OnDestroy()
        {
            // Unsubscribing is needed because the delegates are static and would otherwise keep
            // calling handlers of a destroyed component.
            HOPanelTaskCounterManager.OnInitCounter -= InitCounter;
            HOPanelTaskCounterManager.OnUpdateCounter -= UpdateCounter;
        }
        #endregion

        #region EventHandlers

        private void InitCounter(bool isVisible)
        {
            if(_canvasGroup != null)
                _canvasGroup.alpha = isVisible ? 1 : 0;
            else
                Debug.LogWarning("_canvasGroup is null");
        }

        /// <summary>
        /// For example, currentCount 3 and totalCount 7 give the text 3/7.
        /// </summary>
        private void UpdateCounter(int currentCount, int totalCount)
        {
            if (_counterTextObject != null)
                _counterTextObject.text = currentCount + "/" + totalCount;
            else
                Debug.LogWarning("_counterTextObject is null");
        }

        #endregion
        
        #region Methods
        #endregion
    }
}
