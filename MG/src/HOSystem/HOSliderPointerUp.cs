/*
 * Forwards Unity's pointer-up event on this object to whatever Action is assigned to
 * OnPointerUpAction; nothing happens when it is null.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sirenix.Utilities;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;

namespace HOSystem
{
    public class HOSliderPointerUp : MonoBehaviour, IPointerUpHandler
    {
        public Action OnPointerUpAction;
        public void OnPointerUp(PointerEventData eventData)
        {
            OnPointerUpAction?.Invoke();
        }
    }
}
