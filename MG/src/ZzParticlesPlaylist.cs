/*
 * At Start collects the ParticleSystem of each listed GameObject, in list order, then plays or
 * stops them by index or all together; it also runs in edit mode.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ZzParticlesPlaylist : MonoBehaviour
{
    [SerializeField] private List<GameObject> _vfxToPlay = new List<GameObject>();

    private List<ParticleSystem> _particleSystems = new List<ParticleSystem>();

    private void Start()
    {
        PopulateParticleSystemsList();
    }
    
    /// <summary>
    /// vfxIndex matches a position in _vfxToPlay, and an index outside the list throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void PlayVfx(int vfxIndex)
    {
        _particleSystems[vfxIndex].Play();
    }

    public void StopVfx(int vfxIndex)
    {
        _particleSystems[vfxIndex].Stop();
    }

    public void PlayAllVfx()
    {
        foreach (var TEMP_ps in _particleSystems)
        {
            TEMP_ps.Play();
        }
    }

    public void StopAllVfx()
    {
        foreach (var TEMP_ps in _particleSystems)
        {
            TEMP_ps.Stop();
        }
    }

    private void PopulateParticleSystemsList()
    {
        // List order is kept so indices line up with _vfxToPlay.
        foreach (var TEMP_go in _vfxToPlay)
        {
            _particleSystems.Add(TEMP_go.GetComponent<ParticleSystem>());
        }
    }
}
