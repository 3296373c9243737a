/*
 * Turns clicks on the listed handlers into ArrowType events. Init subscribes Move to each
 * handler's OnMouseClick, and Move plays a short punch-scale, then raises EndOfMove.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace DorvaFen.mg_sorcerersinterference.Scripts
{
    
    public class InputController
    {
        [SerializeField] private List<PointerEventsHandler> _arrows;
        public event Action<ArrowType> EndOfMove;
        public void Init()
        {
            foreach (var handler in _arrows)
            {
                handler.OnMouseClick += Move;
            }
        }
        private void Move(PointerEventsHandler handler)
        {
            handler.transform.DOPunchScale(Vector3.one,0.1f,10);
            // Each handler's object must carry an Arrow component to supply the type.
            EndOfMove?.Invoke(handler.GetComponent<Arrow>().GetArrowType);
        }
    }
}
