/*
 * Runs a matching puzzle in which each Pair has two end images and a line image. Clicking an end
 * selects it and shows its border, and clicking it again deselects it. Clicking another end either
 * completes the pair by tweening the line's fill, or, with a wrong-pair sound, makes the clicked
 * end the new selection. A found pair sets its PairsState entry to 1, saves, and disables both
 * ends. The puzzle is won once every pair listed in _winPairsIndexes is found; this disables the
 * remaining ends, fades in the intersection dot and shows _winAction. LockController is locked for
 * each click and unlocked once the click is handled, after the fill tween when the pair is
 * correct.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace Interactive.Connector
{
    [System.Serializable]
    public class Pair
    {
        public Image Part_1;
        public Image Part_2;
        public Image Line;
    }

    public class InteractiveConnector : Interactives.InteractiveWithState<InteractiveConnector.State>
    {
        public class State
        {
            /// <summary>
            /// Holds one entry per pair: 0 means not found and 1 means found. LoadState also uses
            /// the entry directly as the line's fillAmount.
            /// </summary>
            public int[] PairsState;
        }

        [SerializeField]
        private Pair[] _pairs = default;
        [SerializeField]
        private CanvasGroup _intersectionDot = default;
        [Tooltip("Indexes of pairs, which lines are needed to intersect for win."), SerializeField]
        private int[] _winPairsIndexes = default;
        [SerializeField]
        private float _tweenDuration = 0.5f;
        [SerializeField]
        private AudioClip _onCorrectPairFoundAudio = default;
        [SerializeField]
        private AudioClip _onWrongPairFoundAudio = default;

        private Image _currentSelection;
        /// <summary>
        /// Kept so the selected end's border can be restored through SetFocusObject later.
        /// </summary>
        private PointerEnterHandler _currentSelectionPEH;


        public override List<GameObject> GetHintObject()
        {
            List<GameObject> hintObjects = new List<GameObject>();

            // With nothing selected, the hint is both ends of the first win pair not yet found.
            if (_currentSelection == null)
            {
                SelectHintPair();
            }
            else
            {
                int selectedImagePairIndex = System.Array.FindIndex(_pairs, x => x.Part_1 == _currentSelection || x.Part_2 == _currentSelection);

                // If the selected end belongs to a win pair, only its partner is hinted; otherwise
                // the method falls back to the first unfound win pair. With every win pair found,
                // the returned list is empty rather than null.
                if (System.Array.Exists(_winPairsIndexes, (x) => x == selectedImagePairIndex))
                {
                    if (_currentSelection == _pairs[selectedImagePairIndex].Part_1)
                    {
                        hintObjects.Add(_pairs[selectedImagePairIndex].Part_2.gameObject);
                    }
                    else if (_currentSelection == _pairs[selectedImagePairIndex].Part_2)
                    {
                        hintObjects.Add(_pairs[selectedImagePairIndex].Part_1.gameObject);
                    }
                }
                else
                {
                    SelectHintPair();
                }
            }

            return hintObjects;


            void SelectHintPair()
            {
                for (int i = 0; i < _winPairsIndexes.Length; i++)
                {
                    if (_state.PairsState[_winPairsIndexes[i]] == 0)
                    {
                        hintObjects.Add(_pairs[_winPairsIndexes[i]].Part_1.gameObject);
                        hintObjects.Add(_pairs[_winPairsIndexes[i]].Part_2.gameObject);
                        break;
                    }
                }
            }
        }


        protected override State GetDefaultState()
        {
            return new State() { PairsState = new int[_pairs.Length] };
        }

        protected override void LoadState()
        {
            _currentSelection = null;
            var isWin = CheckWin();

            for (int i = 0; i < _pairs.Length; i++)
            {
                _pairs[i].Line.fillAmount = _state.PairsState[i];
                // Ends stay clickable only for unfound pairs and only before a win; once won,
                // every pair gets false.
                int state = _state.PairsState[i] == 0 && !isWin ? 1 : 0;
                SetPairRaycastValue(i, state == 1 ? true : false);
            }

            _intersectionDot.gameObject.SetActive(true);

            // The dot is always activated, but it is visible only if the puzzle is already won.
            // Otherwise Win fades it in later.
            _intersectionDot.alpha = isWin ? 1f : 0f;
        }

        protected override bool CheckWin()
        {
            for (int i = 0; i < _winPairsIndexes.Length; i++)
            {
                if (_state.PairsState[_winPairsIndexes[i]] == 0)
                {
                    return false;
                }
            }

            return true;
        }

        public void OnSignClick(Image clickedImage)
        {
            LockController.Instance.Lock(this);

            var pointerEnterHandler = clickedImage.GetComponent<PointerEnterHandler>();

            if (_currentSelection == null)
            {
                _currentSelection = clickedImage;
                _currentSelectionPEH = pointerEnterHandler;
                // Passing false shows the border fully opaque and clears FocusObject; passing true
                // reverses both.
                SetFocusObject(_currentSelectionPEH, false);
                LockController.Instance.UnLock(this);
                return;
            }
            else if (_currentSelection == clickedImage)
            {
                _currentSelection = null;
                SetFocusObject(pointerEnterHandler, true);
                LockController.Instance.UnLock(this);
                return;
            }
            else
            {
                // Finds the pair that owns the current selection. The click completes that pair
                // only if clickedImage is the other end of the same pair.
                int index = System.Array.FindIndex(_pairs, (Pair x) => x.Part_1 == _currentSelection || x.Part_2 == _currentSelection);

                if (_currentSelection == _pairs[index].Part_1 && clickedImage == _pairs[index].Part_2)
                {
                    SetFocusObject(_currentSelectionPEH, true);
                    // The two match branches differ only in fillOrigin, so the line fills from
                    // opposite ends depending on which end was picked first.
                    _pairs[index].Line.fillOrigin = 0;

                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onCorrectPairFoundAudio);
                    _pairs[index].Line.DOFillAmount(1f, _tweenDuration).OnComplete(() => { SetPairFound(index); });
                }
                else if (_currentSelection == _pairs[index].Part_2 && clickedImage == _pairs[index].Part_1)
                {
                    SetFocusObject(_currentSelectionPEH, true);
                    _pairs[index].Line.fillOrigin = 1;

                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onCorrectPairFoundAudio);
                    _pairs[index].Line.DOFillAmount(1f, _tweenDuration).OnComplete(() => { SetPairFound(index); });
                }
                else
                {
                    StaticInstance<AudioSystem>.Instance.PlayEffectSound(_onWrongPairFoundAudio);
                    SetFocusObject(_currentSelectionPEH, true);
                    pointerEnterHandler.FocusObject = null;

                    // After a wrong match, the clicked end replaces the previous selection.
                    _currentSelection = clickedImage;
                    _currentSelectionPEH = pointerEnterHandler;

                    LockController.Instance.UnLock(this);
                }
            }
        }

        private void SetFocusObject(PointerEnterHandler peh, bool newState)
        {
            // Takes the first child of the handler's object as the border. true makes it
            // transparent, inactive and the handler's FocusObject; false makes it opaque, active
            // and clears FocusObject.
            GameObject border = peh.transform.GetChild(0).gameObject;
            if (newState)
            {
                border.GetComponent<Image>().color = new Color(1, 1, 1, 0);
                peh.FocusObject = border;
                border.SetActive(false);
            }
            else
            {
                border.GetComponent<Image>().color = new Color(1, 1, 1, 1);
                border.SetActive(true);
                peh.FocusObject = null;
            }
        }

        private void SetPairFound(int pairIndex)
        {
            // Clears the selection, marks the pair, saves and disables its ends before unlocking.
            // Unlocking before CheckWin lets Win take its own lock for the dot fade.
            _currentSelection = null;
            _state.PairsState[pairIndex] = 1;
            SaveState();

            SetPairRaycastValue(pairIndex, false);

            LockController.Instance.UnLock(this);

            if (CheckWin())
            {
                Win();
            }
        }

        private void SetPairRaycastValue(int index, bool newValue)
        {
            _pairs[index].Part_1.raycastTarget = newValue;
            _pairs[index].Part_2.raycastTarget = newValue;
        }

        protected override void Win()
        {
            LockController.Instance.Lock(this);

            // Pairs still at 0 are those outside the win list, so they are disabled too and
            // nothing stays clickable after a win.
            for (int i = 0; i < _pairs.Length; i++)
            {
                if (_state.PairsState[i] == 0)
                {
                    SetPairRaycastValue(i, false);
                }
            }

            _intersectionDot.DOFade(1f, _tweenDuration).OnComplete(() =>
            {
                _winAction.SetActive(true);
                LockController.Instance.UnLock(this);
            });
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // Restores the border of an end still selected when the object is disabled.
            if (_currentSelection != null)
            {
                SetFocusObject(_currentSelectionPEH, true);
                _currentSelection = null;
            }
        }
    }
}
