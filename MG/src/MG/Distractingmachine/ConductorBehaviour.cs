/*
 * Collects the 2D colliders on its own object and lists every other collider currently overlapping
 * any of them, alongside a connection flag that callers set. Init has to run first, because the
 * collider list starts empty.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;


namespace MG.Distractingmachine
{
    public class ConductorBehaviour : MonoBehaviour
    {
        private List<Collider2D> _colliders = new();
        private bool _isConnected;

        public bool IsConnected
        {
            get => _isConnected;
            set => _isConnected = value;
        }

        public List<Collider2D> Colliders => _colliders;

        public void Init()
        {
            _colliders.AddRange(GetComponents<Collider2D>());
        }

        public List<Collider2D> CheckIntersection()
        {
            List<Collider2D> result = new List<Collider2D>();
            foreach (var thisCollider in _colliders)
            {
                List<Collider2D> collidersToResult = new List<Collider2D>();
                // NoFilter accepts colliders on every layer and at every depth.
                thisCollider.OverlapCollider(new ContactFilter2D().NoFilter(), collidersToResult);
                foreach (var col in collidersToResult)
                {
                    // A collider touching several of this object's colliders is added only once.
                    if (!result.Contains(col))
                        result.Add(col);
                }
            }

            return result;
        }
    }
}
