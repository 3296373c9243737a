/*
 * A clickable container in the selection puzzle, with two counter-rotating circles and objects
 * that light up for correct and wrong picks. StartRotation resets both circles and loops them
 * endlessly in opposite directions, and StopRotation kills those loops. A click raises
 * OnMouseClick with this container, so the selection controller can judge it and call back
 * SetCorrectState or ActivateWrongLight.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

namespace DorvaFen.mg_unknownvillain.Scripts
{
    public class MgUnknownVillainContainer : PointerEventsHandler
    {
        [SerializeField] private float targetAngle = 90f;
        [SerializeField] private float rotationDuration = 1f;

        [SerializeField] private GameObject _correctLight;
        [SerializeField] private GameObject _wrongLight;
        [SerializeField] private GameObject _innerCircle;
        [SerializeField] private GameObject _outerCircle;
        [SerializeField] private PointerEnterHandler _pointerEnterHandler;

        private Tweener _innerCircleRotationTweener;
        private Tweener _outerCircleRotationTweener;

        public event System.Action<MgUnknownVillainContainer> OnMouseClick;
        
        public void StartRotation()
        {
            _innerCircle.transform.rotation = Quaternion.identity;
            // LoopType.Incremental adds targetAngle on each loop, so with 90 and 1 s the inner
            // circle keeps turning a quarter turn per second.
            _innerCircleRotationTweener = _innerCircle.transform.DORotate(new Vector3(0, 0, targetAngle), rotationDuration).SetLoops(-1, LoopType.Incremental);
            _outerCircle.transform.rotation = Quaternion.identity;
            // The negated vector makes the outer circle turn the opposite way at the same rate.
            _outerCircleRotationTweener = _outerCircle.transform.DORotate(-new Vector3(0, 0, targetAngle), rotationDuration).SetLoops(-1, LoopType.Incremental);
        }

        public void StopRotation()
        {
            _innerCircleRotationTweener.Kill();
            _outerCircleRotationTweener.Kill();
        }

        public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            OnMouseClick?.Invoke(this);
        }

        public void SetCorrectState(bool state)
        {
            // Marking a container correct gives it the default cursor; clearing the mark restores
            // the finger cursor.
            _pointerEnterHandler.CursorType = state ? CURSORTYPE.DEFAULT : CURSORTYPE.FINGER;
            _correctLight.SetActive(state);
        }

        public void ActivateWrongLight()
        {
            _wrongLight.SetActive(true);

            // The wrong light stays on for one second. Each wrong click schedules its own hide
            // call.
            DOVirtual.DelayedCall(1f, (() => { _wrongLight.SetActive(false); }));
        }
        
        private void OnDestroy()
        {
            DOTween.Kill(transform);
        }
    }
}
