/*
 * A drop zone that lights its correct or wrong indicators for the object it holds. It also sinks
 * below its default local position in proportion to that object's mass divided by _spring. The
 * pairing of objects and zones lives in the stage, and UpdateState reads it back each time it
 * runs. Init must be called first, because it records the default position that every offset
 * starts from.
 */
using DG.Tweening;
using UnityEngine;

namespace MG.Fightingthedragon
{
    public class DropZoneFightingthedragon : DropZoneBase
    {
        private MmgFightingthedragonStage _mmgFightingthedragonStage;
        private Vector3 _defaultPosition;
        /// <summary>
        /// Divides the object's mass, so a larger value makes the zone sink less.
        /// </summary>
        [SerializeField] private float _spring = 1;
        [SerializeField] private GameObject[] _correctLights = new GameObject[0];
        [SerializeField] private GameObject[] _wrongLights = new GameObject[0];
        private float animationTime = 0.5f;

        public void Init(MmgFightingthedragonStage mmgFightingthedragonStage)
        {
            _mmgFightingthedragonStage = mmgFightingthedragonStage;
            // Taken once at Init as the resting spot. Every later position is this value minus the
            // sink offset.
            _defaultPosition = transform.localPosition;

            SetCorrectLights(false);
            SetWrongLights(false);
        }
        public void UpdateState(bool isWithAnimation)
        {
            // An empty zone shows neither light. Otherwise the stage decides which of the two
            // lights is on.
            if (_mmgFightingthedragonStage.IsDragZoneFree(this))
            {
                SetCorrectLights(false);
                SetWrongLights(false);
            }
            else
            {
                bool isCurrentDragObjectCorrect = _mmgFightingthedragonStage.IsDropZoneHaveCorrectDragObject(this);
                SetCorrectLights(isCurrentDragObjectCorrect);
                SetWrongLights(!isCurrentDragObjectCorrect);
            }

            Vector3 newPos = _defaultPosition;

            DragObjectFightingthedragon dragObject = _mmgFightingthedragonStage.GetDragObjectForDropZone(this);
            if (dragObject != null)
            {
                // Example: a mass of 2 with a spring of 4 moves the zone 50 units down. A mass of
                // 1 with a spring of 1 moves it 100 units down. With no object, the zone goes back
                // to its default position.
                newPos -= new Vector3(0, 100 * (dragObject.Mass / _spring));
            }

            if (!isWithAnimation)
            {
                transform.localPosition = newPos;
                return;
            }

            // Stops any move still running on this transform without jumping it to its end, so a
            // new target does not fight an unfinished tween.
            DOTween.Kill(transform, false);
            transform.DOLocalMove(newPos, animationTime);
        }
        private void SetCorrectLights(bool state)
        {
            if(_correctLights != null)
            {
                for(int i = 0; i < _correctLights.Length; i++)
                {
                    if (_correctLights[i] != null)
                    {
                        _correctLights[i].SetActive(state);
                    }
                }
            }
        }
        private void SetWrongLights(bool state)
        {
            if (_wrongLights != null)
            {
                for (int i = 0; i < _wrongLights.Length; i++)
                {
                    if (_wrongLights[i] != null)
                    {
                        _wrongLights[i].SetActive(state);
                    }
                }
            }
        }
    }
}
