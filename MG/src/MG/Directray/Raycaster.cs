/*
 * Traces a 2D ray from this object along its up axis and draws the path into a LineRenderer,
 * reflecting it off colliders tagged Respawn. The path length is capped at _length and the number
 * of bounces at _reflections. A hit on a collider tagged Finish raises OnFinishHits. SetVisible
 * fades the line colour over 0.3 seconds.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace MG.Directray
{
    [RequireComponent(typeof(LineRenderer))]
    public class Raycaster : MonoBehaviour
    {
        [SerializeField] private int _reflections;
        [SerializeField] private float _length;
        [SerializeField] private LayerMask _layerDetection;

        private LineRenderer _raycaster;
        
        private RaycastHit2D start;
        private RaycastHit2D end;

        public event Action OnFinishHits;

        public void Init()
        {
            _raycaster = GetComponent<LineRenderer>();
            // This is a global Physics2D setting: a ray that starts inside a collider does not
            // report that collider, which matters because every bounce starts on a surface.
            Physics2D.queriesStartInColliders = false;
        }

        public void OnOpen()
        {
            if (_raycaster == null)
            {
                _raycaster = GetComponent<LineRenderer>();
            }
            
            Cast();
            SetVisible(true);
        }
        
        public void OnPreClose()
        {
            if (_raycaster == null)
            {
                _raycaster = GetComponent<LineRenderer>();
            }
            
            SetVisible(false);
        }

        public void SetVisible(bool state)
        {
            var visibleColor = state ? Color.white : new Color(255f, 255f, 255f, 0);
            _raycaster.DOColor(new Color2(visibleColor, visibleColor), new Color2(visibleColor, visibleColor), 0.3f);
        }

        public void Cast()
        {
            float totalDistance = 0;
            _raycaster.positionCount = 1;
            _raycaster.SetPosition(0, transform.position);

            // On a miss the normal is zero, and reflecting about zero returns transform.up
            // unchanged, so the miss branch extends the line straight along up.
            start = Physics2D.Raycast(transform.position, transform.up, _length, _layerDetection);
            var direction = Vector2.Reflect(transform.up, start.normal);

            for (int i = 0; i < _reflections; i++)
            {
                // Stops once the hits have used the full length.
                if (totalDistance >= _length)
                {
                    break;
                }
                
                _raycaster.positionCount += 1;

                if (start.collider != null)
                {
                    totalDistance += start.distance;
                    _raycaster.SetPosition(_raycaster.positionCount - 1, start.point);
                        if (start.collider.CompareTag("Respawn"))
                        {
                            //when direction to tow same mirrors
                            start.collider.enabled = false;
                            // The hit mirror's collider is off during this cast, so the reflected
                            // ray cannot hit it again. The cast covers only the remaining length;
                            // for example, 10 in total with 4 used leaves 6.
                            end = Physics2D.Raycast(start.point, direction, _length - totalDistance, _layerDetection);
                            direction = Vector2.Reflect(direction, end.normal);
                            start.collider.enabled = true;

                            // The new hit becomes the next segment's start; if it missed, the next
                            // pass extends the line along direction and stops.
                            start = end;
                        }
                        else if (start.collider.CompareTag("Finish"))
                        {
                            OnFinishHits?.Invoke();
                        }
                        else
                        {
                            // Any other collider ends the line at its surface.
                            break;
                        }
                }
                else
                {
                    // With no hit, the last vertex is the previous vertex moved along direction by
                    // the remaining length.
                    _raycaster.SetPosition(_raycaster.positionCount - 1, (Vector2)_raycaster.GetPosition(_raycaster.positionCount - 2) + direction * (_length - totalDistance));
                    break;
                }
            }
        }
    }
}
