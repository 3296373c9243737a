/*
 * Falls 1000 units straight down over four seconds from its spawn point, then destroys itself;
 * destroying it earlier also kills its tween.
 */
using DG.Tweening;
using UnityEngine;

namespace MG.Trespasser
{
    public class MgTrespasserProjectile : MonoBehaviour
    {
        private void Start()
        {
            transform.DOMove(transform.position + Vector3.down * 1000f, 4f).SetEase(Ease.Flash).OnComplete(() =>
            {
                Destroy(gameObject);
            });
        }

        private void OnDestroy()
        {
            transform.DOKill();
        }
    }
}
