/*
 * Animates one stone: one second to the spawner's floor point, then five seconds to the stone
 * point while growing to 1.5 scale. If not dodged by then, it damages the player. Either way, the
 * spawner is asked for the next stone and this one is destroyed.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class StoneMovement : MonoBehaviour
{
    public StoneSpawner StoneSpawner { get; set; }
    /// <summary>
    /// Set by StoneSpawner when this stone is dodged; read when the approach finishes.
    /// </summary>
    public bool StoneDodged { get; set; } =  false;
    
    private void Start()
    {
        transform.DOLocalMove(StoneSpawner.FloorPoint.position, 1f).SetEase(Ease.Linear).OnComplete(() =>
        {
            transform.DOLocalMove(StoneSpawner.StonePoint.position, 5f).SetEase(Ease.Linear).OnPlay(
                () => { transform.DOScale(Vector3.one * 1.5f, 5f); }).OnComplete(
                () =>
                {
                    if (!StoneDodged) StoneSpawner.TakeDamage();
                    StoneSpawner.SpawnStone();
                    transform.DOKill();
                    Destroy(gameObject);
                });
        });
    }

    public void Kill()
    {
        StartCoroutine(KillCoroutine());
    }
    
    private IEnumerator KillCoroutine()
    {
        // Waits half a second, the length of the dodge tween, before stopping tweens and
        // destroying the stone.
        yield return new WaitForSeconds(0.5f);
        transform.DOKill();
        Destroy(gameObject);
    }
}
