/*
 * A rotation puzzle in which each button turns by _rotationAngle degrees around z when clicked. It
 * is solved when every button's rounded z rotation equals its configured correct angle. The saved
 * state holds one angle per button, and LoadState applies those angles and registers the click
 * listeners that OnDisable removes. Each click runs the rotation steps, locks input, tweens the
 * button and saves the target angle, and the win check runs when the tween ends. With
 * _isCorrectAngleBlocked set, a button that reaches its correct angle stops taking clicks.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using Interactives;
using UnityEngine;
using UnityEngine.UI;

namespace InteractivesLibrary.InteractiveCorrectCode.Scripts
{
    public class InteractiveCorrectCode : InteractiveWithState<InteractiveCorrectCode.State>
    {
        public class State
        {
            /// <summary>
            /// Rounded z rotation per button, in _clickObjects order.
            /// </summary>
            public int[] CurrentAngles { get; set; }
        }

        [SerializeField]
        private List<ActionStep> _rotationSteps;
        [SerializeField]
        private ClickObject[] _clickObjects;
        /// <summary>
        /// When set, a button at its correct angle ignores clicks, both through raycastTarget and
        /// through the check in CheckClick.
        /// </summary>
        [SerializeField]
        private bool _isCorrectAngleBlocked;
        [SerializeField]
        private int _rotationAngle;

        private const float TWEEN_TIME = .3f;

        [Serializable]
        public class ClickObject
        {
            /// <summary>
            /// Compared with the rounded eulerAngles.z, which Unity reports in the 0 to 360 range,
            /// so a correct angle must be given there: 270 can match, -90 cannot.
            /// </summary>
            [SerializeField]
            private int _correctAngle;
            [SerializeField]
            private Button _clickObject;

            public int GetCorrectAngle => _correctAngle;
            public Button GetClickObject => _clickObject;
        }

        public override List<GameObject> GetHintObject()
        {
            List<GameObject> objList = new List<GameObject>();
            // Picks the first button, in array order, whose rounded rotation differs from its
            // correct angle.
            objList.Add(Array.Find(_clickObjects, x => Mathf.RoundToInt(x.GetClickObject.transform.eulerAngles.z) != x.GetCorrectAngle).GetClickObject.gameObject);
            return objList;
        }

        protected override State GetDefaultState()
        {
            var state = new State();
            state.CurrentAngles = new int[_clickObjects.Length];
            for (int i = 0; i < _clickObjects.Length; i++)
            {
                // The default state is read from the rotations set up in the scene.
                state.CurrentAngles[i] = Mathf.RoundToInt(_clickObjects[i].GetClickObject.transform.eulerAngles.z);
            }
            return state;
        }

        protected override void LoadState()
        {
            for (int i = 0; i < _clickObjects.Length; i++)
            {
                var ind = i;
                var clickObject = _clickObjects[i];
                // Listeners are added on every load; OnDisable removes them all, so a later load
                // does not stack duplicates.
                clickObject.GetClickObject.onClick.AddListener(() =>
                {
                    CheckClick(ind);
                });
                if (_isCorrectAngleBlocked)
                {
                    if (_state.CurrentAngles[i] == clickObject.GetCorrectAngle)
                    {
                        clickObject.GetClickObject.image.raycastTarget = false;
                    }
                }

                // Only z is replaced; x and y keep the button's current rotation.
                Vector3 eulerAngles = clickObject.GetClickObject.transform.eulerAngles;
                eulerAngles = new Vector3(eulerAngles.x, eulerAngles.y, _state.CurrentAngles[i]);
                clickObject.GetClickObject.transform.eulerAngles = eulerAngles;
            }
        }

        protected override bool CheckWin()
        {
            return !Array.Exists(_clickObjects, x => Mathf.RoundToInt(x.GetClickObject.transform.eulerAngles.z) != x.GetCorrectAngle);
        }

        protected override void Win()
        {
            // All buttons stop receiving raycasts, so nothing can be rotated after the solution.
            _winAction.SetActive(true);
            foreach (var clickObject in _clickObjects)
            {
                clickObject.GetClickObject.image.raycastTarget = false;
            }
        }

        private void CheckClick(int index)
        {
            var clickObject = _clickObjects[index];
            Transform obj = clickObject.GetClickObject.transform;
            if (!_isCorrectAngleBlocked || Mathf.RoundToInt(obj.eulerAngles.z) != clickObject.GetCorrectAngle)
            {
                // The target is the current angle plus the step, unnormalized: 300 plus 90 gives
                // 390, which Unity then reports as 30. It is saved right away, so the state
                // records the tween's end position.
                float zAngle = obj.eulerAngles.z + _rotationAngle;
                Rotate(clickObject, zAngle);
                _state.CurrentAngles[index] = Mathf.RoundToInt(zAngle);
                SaveState();
            }
        }

        private void Rotate(ClickObject clickObject, float zAngle)
        {
            Executor.Execute(_rotationSteps);
            LockController.Instance.Lock(this);
            clickObject.GetClickObject.transform.DORotate(new Vector3(0, 0, zAngle), TWEEN_TIME).OnComplete(() =>
            {
                // When the tween ends: block the button if it is now correct, check for a win,
                // then release the lock taken above.
                if (_isCorrectAngleBlocked && Mathf.RoundToInt(clickObject.GetClickObject.transform.eulerAngles.z) == clickObject.GetCorrectAngle)
                {
                    clickObject.GetClickObject.image.raycastTarget = false;
                }

                if (CheckWin())
                {
                    Win();
                }
                LockController.Instance.UnLock(this);
            });
        }

        protected override void OnDisable()
        {
            // RemoveAllListeners clears the listeners added from code, which includes those
            // registered in LoadState.
            base.OnDisable();

            foreach (var cl in _clickObjects)
                cl.GetClickObject.onClick.RemoveAllListeners();
        }
    }
}
