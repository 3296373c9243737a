/*
 * Runs a deduction stage where the player links circles in order with arrows. Clicking a circle
 * starts an arrow that follows the pointer, or snaps to a circle the pointer is over. A second
 * click keeps the arrow only if it goes from circle CurrentIndex to CurrentIndex + 1, and then
 * CurrentIndex advances; any other second click, or a click off every circle, fades the arrow
 * away. Circles forward their pointer events to the stage. A coroutine lays out each placed arrow
 * between its two circles every frame. The stage is won when CurrentIndex equals the number of
 * arrows.
 */
using System;
using System.Collections;
using MG.Base;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace MG.Deduction
{

    /// <summary>
    /// Each circle forwards pointer down, enter and exit to the stage. Its Id is its index in the
    /// stage's array, which is its place in the winning order.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup), typeof(RectTransform))]
    public class MgDeductionCircle : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
    {

        private MgDeductionStage _mgManager;
        private CanvasGroup _canvasGroup;
        private int _id;
        private float _radius;

        public int Id => _id;
        public float Radius => _radius;


        public void Init(MgDeductionStage mgManager, int id)
        {

            _mgManager = mgManager;
            _canvasGroup = GetComponent<CanvasGroup>();
            _id = id;
            // The radius is half of sizeDelta.x; for example, a width of 120 gives 60. Arrows are
            // shortened by this amount so they stop at the circle's edge.
            _radius = GetComponent<RectTransform>().sizeDelta.x / 2;

        }


        public void SetRaycast(bool newValue)
        {
            // With blocksRaycasts off, the circle gets no pointer events, so no arrow can start or
            // end on it.
            _canvasGroup.blocksRaycasts = newValue;
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            _mgManager.OnCircleClick(this);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            _mgManager.OnArrowEnterCircle(this);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            _mgManager.OnArrowExitCircle();
        }
    }

    public class MgDeductionStage : AMgStageController<MgDeductionStage.State>
    {
        #region Vars

        public override event Action<IMgStageState> OnStateUpdate;
        public override event Action OnStageCompleted;
        public override event Action OnStageFailed = () => { };

        /// <summary>
        /// Arrow i joins circle i to circle i + 1, so there must be at least one more circle than
        /// arrows for CalculateStayArrow to find its end circle.
        /// </summary>
        [SerializeField, Tooltip("Circles in win-order")] private MgDeductionCircle[] _circles;
        [SerializeField] private MgDeductionArrow[] _arrows;
        [Header("Sounds")]
        [SerializeField] private AudioClip _onCircleClickSound;
        [SerializeField] private AudioClip _onArrowRemoveSound;

        private bool _isArrowDrag;
        /// <summary>
        /// Update reads this to tell a click on empty space from a click on a circle.
        /// </summary>
        private bool _isMouseOverCircle;
        private Coroutine _dragRoutine;
        /// <summary>
        /// A value of -1 means no circle; the end id is -1 whenever the pointer is not over a
        /// circle other than the start one.
        /// </summary>
        private int _arrowStartCircleId = -1;
        private int _arrowEndCircleId = -1;



        #region Interface Methods
        public override void Init()
        {
            for (int i = 0; i < _circles.Length; i++)
            {
                _circles[i].Init(this, i);
            }

            for (int i = 0; i < _arrows.Length; i++)
            {
                _arrows[i].Init();
            }

        }

        public override IMgStageState GetDefaultState()
        {
            var state = new State { CurrentIndex = 0 };
            // Getting the default state also clears any drag that was in progress.
            _isArrowDrag = false;
            return state;
        }

        public override void UpdateState(State state)
        {
            _state = state;

            // Once the stage is won, circles stop taking input.
            SetRaycast(!CheckWin());

            // This only shows the arrows that are already placed; arrows past CurrentIndex are not
            // hidden here.
            for (int i = 0; i < _state.CurrentIndex; i++)
            {
                _arrows[i].gameObject.SetActive(true);
            }

            // This stops any drag coroutine and any earlier layout loop, so only one
            // MakeArrowsStay runs.
            StopAllCoroutines();
            StartCoroutine(MakeArrowsStay());
        }

        private void SetRaycast(bool newValue)
        {
            for (int i = 0; i < _circles.Length; i++)
            {
                _circles[i].SetRaycast(newValue);
            }
        }

        private IEnumerator MakeArrowsStay()
        {
            while (true)
            {
                // Both bounds apply, so a CurrentIndex larger than the arrow count cannot read
                // past the array.
                for (int i = 0; i < _state.CurrentIndex && i < _arrows.Length; i++)
                {
                    CalculateStayArrow(_arrows[i], i);
                }

                yield return null;
            }
        }

        public override void SetVisibleForReset(bool isVisible, Action onComplete = null)
        {
            if (!isVisible)
            {
                // With no arrows placed, there is nothing to fade, so the reset completes at once.
                if (_state.CurrentIndex == 0)
                {
                    onComplete?.Invoke();
                    return;
                }

                // Fades the placed arrows 1..CurrentIndex-1 without a callback; only arrow 0
                // reports completion.
                for (int i = 1; i < _state.CurrentIndex; i++)
                {
                    _arrows[i].ChangeAlpha(0, true);
                }

                _arrows[0].ChangeAlpha(0, true, () => onComplete?.Invoke());

                return;
            }

            onComplete?.Invoke();
        }

        public override bool CheckWin()
        {
            return _state.CurrentIndex == _arrows.Length;
        }

        public override IEnumerator Skip(bool isChained)
        {
            bool nextStep;
            var skipIndex = _state.CurrentIndex;
            // Remaining arrows fade in one after another, with a 1.5 second pause before each one
            // after the first.
            for (int i = skipIndex; i < _arrows.Length; i++)
            {
                if (i > skipIndex)
                {
                    yield return new WaitForSeconds(1.5f);
                }
                nextStep = false;
                _arrows[i].ChangeAlpha(0, false);
                _arrows[i].gameObject.SetActive(true);
                // CurrentIndex goes up before the fade-in, so a running MakeArrowsStay loop places
                // the arrow while it appears.
                _state.CurrentIndex++;
                _arrows[i].ChangeAlpha(1, true, () => nextStep = true);
                yield return new WaitWhile(() => !nextStep);
            }

            // The state is reported once, after every arrow has been shown.
            OnStateUpdate?.Invoke(_state);

            if (CheckWin())
            {
                SetGameWon();
            }

        }

        #endregion
        #endregion


        #region Events
        public void OnCircleClick(MgDeductionCircle clickedCircle)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onCircleClickSound, false, 1, 1);

            if (_isArrowDrag)
            {
                _isArrowDrag = false;
                // Only the next pair in order counts; for example, with CurrentIndex 2, the arrow
                // must run from circle 2 to circle 3.
                if (_arrowStartCircleId == _state.CurrentIndex && _arrowEndCircleId == _state.CurrentIndex + 1)
                {
                    StopCoroutine(_dragRoutine);
                    _state.CurrentIndex++;

                    OnStateUpdate?.Invoke(_state);

                    if (CheckWin())
                    {
                        SetGameWon();
                    }
                }
                else
                {
                    StopCoroutine(_dragRoutine);
                    // A wrong pair fades out and is deactivated, and CurrentIndex stays the same.
                    RemoveArrow(_arrows[_state.CurrentIndex]);
                }
            }
            else
            {
                // Any circle can start an arrow; the start is only checked on the second click.
                _isArrowDrag = true;
                _arrowStartCircleId = clickedCircle.Id;
                _dragRoutine = StartCoroutine(DragArrow());
            }

        }

        public void OnArrowEnterCircle(MgDeductionCircle circle)
        {
            _isMouseOverCircle = true;

            // Entering the start circle does not set an end, so the arrow keeps following the
            // pointer.
            if (circle.Id != _arrowStartCircleId)
            {
                _arrowEndCircleId = circle.Id;
            }
        }

        public void OnArrowExitCircle()
        {
            _isMouseOverCircle = false;
            _arrowEndCircleId = -1;
        }

        #endregion


        private void SetGameWon()
        {
            SetRaycast(false);
            OnStageCompleted?.Invoke();
        }

        private Vector2 GetObjectPos(bool forArrowEnd)
        {
            if (!forArrowEnd)
            {
                return _circles[_arrowStartCircleId].transform.position;
            }

            // The end is the hovered circle's center, or the pointer when no end circle is set.
            return _arrowEndCircleId == -1 ? DragDropHelpMethods.GetPointerPosition() : (Vector2)_circles[_arrowEndCircleId].transform.position;
        }

        private void CalculateDragArrow(MgDeductionArrow arrow)
        {
            float distance = Vector2.Distance(GetObjectPos(false), GetObjectPos(true));


            // A zero distance is skipped, which avoids the 0 / 0 angle that would give NaN.
            if (distance != 0)
            {
                if (_arrowEndCircleId != -1)
                {
                    // The arrow is shortened by both radii only when it is snapped to a circle, so
                    // it spans the gap between the edges; for example, centers 300 apart with
                    // radii of 50 each give 200.
                    distance -= _circles[_arrowEndCircleId].Radius + _circles[_arrowStartCircleId].Radius;
                }
                arrow.SetSize(distance);

                var startPos = GetObjectPos(false);
                var endPos = GetObjectPos(true);

                arrow.transform.localPosition = arrow.transform.parent.InverseTransformPoint((startPos + endPos) / 2);
                var angle = GetArrowAngle(startPos, endPos);
                arrow.transform.rotation = Quaternion.Euler(0, 0, angle);

            }
        }

        private void CalculateStayArrow(MgDeductionArrow arrow, int index)
        {
            var startPos = (Vector2)_circles[index].transform.position;
            var endPos = (Vector2)_circles[index + 1].transform.position;

            var distance = Vector2.Distance(startPos, endPos);
            distance -= _circles[index].Radius + _circles[index + 1].Radius;


            arrow.SetSize(distance);

            arrow.transform.localPosition = arrow.transform.parent.InverseTransformPoint((startPos + endPos) / 2);
            var angle = GetArrowAngle(startPos, endPos);

            // When both centers coincide, 0 / 0 gives NaN; the rotation is left as it was,
            // although the size and position are already set.
            if (float.IsNaN(angle))
            {
                return;
            }

            arrow.transform.rotation = Quaternion.Euler(0, 0, angle);
        }

        private float GetArrowAngle(Vector2 position1, Vector2 position2)
        {
            // For example, from (0,0) to (100,100), height and width are both -100, the ratio is
            // 1, atan gives 45, and no 180 is added, so the result is 45.
            var height = position1.y - position2.y;
            var width = position1.x - position2.x;

            // Atan only covers -90..90 degrees, so pointing left, or straight up or down, needs the
            // 180 added below. For a target straight left, atan(0) = 0 becomes 180; straight down,
            // atan(+infinity) = 90 becomes 270; straight up, atan(-infinity) = -90 becomes 90.
            var angle = Mathf.Atan(height / width) * 180 / Mathf.PI;

            angle = position1.x > position2.x || width == 0 ? angle + 180 : angle;

            return angle;
        }

        private void Update()
        {
            // A click while dragging that lands on no circle cancels the arrow; clicks on circles
            // are handled by OnCircleClick instead.
            if (_isArrowDrag && Mouse.current.leftButton.wasPressedThisFrame && !_isMouseOverCircle)
            {
                _isArrowDrag = false;
                StopCoroutine(_dragRoutine);
                RemoveArrow(_arrows[_state.CurrentIndex]);
            }
        }

        private IEnumerator DragArrow()
        {
            // The arrow being drawn is always the one at CurrentIndex, so this needs CurrentIndex
            // to be less than the arrow count.
            var arrow = _arrows[_state.CurrentIndex];
            arrow.transform.localPosition = arrow.transform.parent.InverseTransformPoint(_circles[_arrowStartCircleId].transform.position);
            // The arrow is placed on the start circle with zero size before it is activated, so it
            // does not show its old layout.
            arrow.SetSize(0);
            CalculateDragArrow(arrow);
            arrow.gameObject.SetActive(true);
            arrow.ChangeAlpha(1f, false);

            // The loop ends when _isArrowDrag turns false, or earlier if the coroutine is stopped.
            while (_isArrowDrag)
            {
                CalculateDragArrow(arrow);

                yield return null;
            }
        }

        private void RemoveArrow(MgDeductionArrow arrow, Action onComplete = null)
        {
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onArrowRemoveSound, false, 1, 1);
            // The sound plays at once, but the arrow is deactivated and onComplete runs only after
            // the fade ends.
            arrow.ChangeAlpha(0, true, () =>
            {
                arrow.gameObject.SetActive(false);
                onComplete?.Invoke();
            });
        }

        private void OnDisable()
        {
            // This also ends the layout loop; only UpdateState starts it again.
            StopAllCoroutines();
        }

        public class State : IMgStageState
        {
            public int CurrentIndex;
        }
    }
}
