/*
 * While IsHeld is true, makes the ladder follow the mouse in world x and y once per frame, keeping
 * its own z; clearing IsHeld ends the routine at its next check.
 */
using System.Collections;
using UnityEngine;

namespace MG.Trespasser
{
    public class MgTrespasserLadder : MonoBehaviour
    {
        public bool IsHeld { get; set; }

        public IEnumerator MoveRoutine()
        {
            while (IsHeld)
            {
                var worldPosition = Utilities.Helpers.GetMouseWorldPosition();
                transform.position = new Vector3(worldPosition.x, worldPosition.y, transform.position.z);
                yield return null;
            }
        }
    }
}
