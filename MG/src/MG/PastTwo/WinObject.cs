/*
 * Raises WinEvent whenever any 2D collider enters this object's trigger.
 */
using System;
using UnityEngine;
namespace MG.PastTwo
{
    public class WinObject : MonoBehaviour
    {
        public Action WinEvent;

        private void OnTriggerEnter2D(Collider2D other)
        {
            WinEvent?.Invoke();
        }

    }
}
