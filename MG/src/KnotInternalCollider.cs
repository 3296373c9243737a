/*
 * Forwards 2D trigger enter and exit events from this collider to a KnotMovement, which decides
 * what they mean.
 */
using UnityEngine;

public class KnotInternalCollider : MonoBehaviour
{
   [SerializeField] private KnotMovement _knotMovement;

   private void OnTriggerEnter2D(Collider2D col)
   {
      _knotMovement.InternalEnter(col);
   }

   private void OnTriggerExit2D(Collider2D other)
   {
      _knotMovement.InternalExit(other);
   }
}
