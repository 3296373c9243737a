/*
 * Scrolls this transform horizontally against a target's local x, clamped to the range −346 to 0.
 * A target at x 100 gives −100, one at −20 gives 0, and one at 400 gives −346. A time of 0 snaps
 * into place. Otherwise the LockController lock is held for the tween, which is skipped when the
 * transform is already there.
 */
using DG.Tweening;
using UnityEngine;

namespace MG.Pursuit2 {
    public class MgPursuitMapController : MonoBehaviour
    {
        public void UpdateMap(Transform newPosition, float time = 0)
        {
            Vector3 newPos = new Vector3(-newPosition.localPosition.x, 0, 0);
            if (newPosition.localPosition.x < 0)
            {
                newPos = new Vector3(0, 0, 0);
            }
            else if (newPosition.localPosition.x > 346)
            {
                newPos = new Vector3(-346, 0, 0);
            }

            if (time == 0)
            {
                this.transform.position = newPos;
                return;
            }
            
            if (newPos != this.transform.position)
            {
                LockController.Instance.Lock(this);
                transform.DOMove(newPos, time).SetEase(Ease.Linear).OnComplete(() =>
                {
                    LockController.Instance.UnLock(this);
                });
            }
        }
       
    }
}
