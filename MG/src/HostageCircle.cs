/*
 * A tappable circle that moves to an inner target over 2.5 seconds. If it arrives, it reports to
 * the hostage-release manager whether it was a good circle and destroys itself. If it is tapped
 * first, it is destroyed with a sound and reports nothing.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

public class HostageCircle : MonoBehaviour, IPointerDownHandler
{
    public GameObject InnerCircle
    {
        get;
        set;
    }

    [SerializeField]
    private bool _isGood;

    [SerializeField]
    private AudioClip _destroySound;

    [SerializeField]
    private AudioClip _spawnSound;

    public DorvaFen.mg_hostagerelease.Scripts.MgHostageReleaseManager HostageReleaseManager { get; set; } 

    private void Start()
    {
        // InnerCircle and HostageReleaseManager must be set before Start runs; the spawner sets
        // them right after Instantiate.
        transform.DOMove(InnerCircle.transform.position, 2.5f).OnComplete(delegate
        {
            HostageReleaseManager.PiecePassed(_isGood);
            Destroy(gameObject);
        });

        StartCoroutine(PlaySpawnSoundRoutine());
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_destroySound);
        // Killing the tween without completing it stops OnComplete from firing, so a tapped circle
        // never counts as passed.
        transform.DOKill();
        Destroy(gameObject);
    }

    private IEnumerator PlaySpawnSoundRoutine()
    {
        yield return new WaitForSeconds(0.5f);
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(_spawnSound);
    }
}
