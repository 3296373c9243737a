/*
 * Patrols an enemy drone around its points in a closed cycle. Each coroutine steps toward one
 * point every frame until it arrives, then starts a new coroutine for the next index, wrapping to
 * 0 after the last point.
 */
using System.Collections;
using UnityEngine;


namespace MG.Scanningbarrier
{
    public class MgScanningbarrierEnemyDron : MonoBehaviour
    {
        [SerializeField] private Transform[] _points;
        [SerializeField] private int _speed = 500;

        public void Start()
        {
            transform.position = _points[0].position;
            StartCoroutine(MoveToPoint(1));
        }

        private IEnumerator MoveToPoint(int pointId)
        {
            if (pointId >= _points.Length)
            {
                pointId = 0;
            }
            
            Vector2 destination = _points[pointId].position;
            while (!DragDropHelpMethods.AreVectorsEqual(transform.position, destination))
            {
                // _speed times deltaTime is the distance per frame, so _speed is in world units
                // per second.
                transform.position = Vector2.MoveTowards(transform.position, destination, _speed * Time.deltaTime);
                yield return null;
            }
            StartCoroutine(MoveToPoint(pointId + 1));
        }
    }
}
