/*
 * Spawns hostage circles at intervals until the release manager reports the game won, then hides
 * itself. Each circle gets the shared inner target and the manager assigned right after it is
 * created.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HostageCircleManager : MonoBehaviour
{
    [SerializeField]
    private DorvaFen.mg_hostagerelease.Scripts.MgHostageReleaseManager _hostageReleaseManager;

    [SerializeField]
    private GameObject _innerCircle;

    [SerializeField]
    private float _spawnDelay;

    [SerializeField]
    private float _maxRadius;

    [SerializeField]
    private List<HostageCircle> _setCircles;

    private void Start()
    {
        StartCoroutine(SpawnCircles());
    }

    private IEnumerator SpawnCircles()
    {
        while (!_hostageReleaseManager.GameWon)
        {
            yield return new WaitForSeconds(_spawnDelay);

            // Normalizing a point inside the unit circle puts it on the rim, so every circle
            // starts exactly _maxRadius from the world origin; Instantiate with a parent still
            // takes a world position.
            Vector2 random = Random.insideUnitCircle.normalized * _maxRadius;
            // Random.Range with ints excludes the upper bound, so any prefab in the list can be
            // picked.
            var circle = Instantiate(_setCircles[Random.Range(0, _setCircles.Count)], random, Quaternion.identity, transform);
            circle.InnerCircle = _innerCircle;
            circle.HostageReleaseManager = _hostageReleaseManager;
        }

        if(_hostageReleaseManager.GameWon)
        {
            gameObject.SetActive(false);
        }
    }
}
