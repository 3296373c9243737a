/*
 * Shows a linear sequence of pages one at a time, with left and right buttons stepping the base
 * currentPageNumber. Init wires the buttons, builds each page's transform list in
 * GameObjectsOnPages and shows the start page without animation. SwitchPage clamps the index,
 * calls UpdatePage(true) and runs the matching action list. UpdatePage fades the current page's
 * sprites, images and texts in and the others out, deactivating hidden pages when a timer ends,
 * then refreshes the page-number text and button visibility. _isPageSwapLock blocks switching
 * until the fade timer clears it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace HOSystem
{
    /// <summary>
    /// Shows one page at a time with a cross-fade; left and right buttons step the page and run
    /// their action lists.
    /// </summary>
    public class HOPagesBook : HOPagesBase
    {
        /// <summary>
        /// One random clip from this array plays after each button click.
        /// </summary>
        [SerializeField]
        private AudioClip[] _buttonSounds = new AudioClip[] { };

        [SerializeField]
        private GameObject _leftButton;
        /// <summary>
        /// Run through Executor with this object after a step to the left that changed the page.
        /// </summary>
        public List<ActionStep> SwapLeftActionList;
        [SerializeField]
        private GameObject _rightButton;
        /// <summary>
        /// Run after a step to the right that changed the page.
        /// </summary>
        public List<ActionStep> SwapRightActionList;
        /// <summary>
        /// Array order defines page indices, which currentPageNumber indexes.
        /// </summary>
        [SerializeField]
        public Page[] Pages;
        /// <summary>
        /// Seconds for each fade and for the lock timer.
        /// </summary>
        [SerializeField]
        private float _timePageSwap = 0.2f;

        /// <summary>
        /// Set by animated updates and cleared by their timer; SwitchPage does nothing while it is
        /// true.
        /// </summary>
        private bool _isPageSwapLock;

        /// <summary>
        /// Optional: when unassigned, the page-number update is skipped.
        /// </summary>
        [SerializeField]
        private TextMeshProUGUI _numberPageText;
        [SerializeField]
        NumberPageTextMode _numberPageTextMode = NumberPageTextMode.currentNumberSlashPageCount;
        private enum NumberPageTextMode
        {
            currentNumber,
            currentNumberSlashPageCount
        }

        public override void Init()
        {
            if (isInited)
            {
                return;
            }
            isInited = true;

            base.Init();

            // Reuses an existing click component or adds one; left steps back.
            OnClickExecuteUnityEvent leftButton = _leftButton.GetComponent<OnClickExecuteUnityEvent>();
            if (leftButton == null)
            {
                leftButton = _leftButton.AddComponent<OnClickExecuteUnityEvent>();
            }
            leftButton.ExecutedUnityEvent.AddListener(() =>
            {
                SwitchPage(false);
                // The sound plays whether or not the page changed.
                Utilities.Helpers.PlayRandomEffectSoundFromArray(_buttonSounds);
            });

            OnClickExecuteUnityEvent rightButton = _rightButton.GetComponent<OnClickExecuteUnityEvent>();
            if (rightButton == null)
            {
                rightButton = _rightButton.AddComponent<OnClickExecuteUnityEvent>();
            }
            rightButton.ExecutedUnityEvent.AddListener(() =>
            {
                SwitchPage(true);
                Utilities.Helpers.PlayRandomEffectSoundFromArray(_buttonSounds);
            });

            // Create Dictionary for each gameobject
            GameObjectsOnPages = new Dictionary<Page, List<Transform>>();
            // Each list holds every page object and all its children, inactive ones included.
            for (int i = 0; i < Pages.Length; i++)
            {
                List<Transform> objToFind = new List<Transform>();

                foreach (GameObject go in Pages[i].PageGameObjects)
                {
                    Transform[] tArr = go.transform.GetComponentsInChildren<Transform>(true);
                    objToFind.AddRange(tArr);
                }
                GameObjectsOnPages.Add(Pages[i], objToFind);
            }

            // Shows the current page, hides the rest, and sets the text and buttons with no fade.
            UpdatePage(false);
        }

        /// <summary>
        /// E.g. with 5 pages at index 2 and matches on pages 0 and 4, both buttons are returned; a
        /// match only on the current page gives an empty list.
        /// </summary>
        public override List<List<GameObject>> GetHintPositionsForObjects(List<GameObject> findObjects)
        {
            List<List<GameObject>> open = new List<List<GameObject>>();

            // The current page is excluded, so the hint points only at buttons that lead to
            // another page with a match.
            bool[] isHasForPage = new bool[Pages.Length];
            for (int i = 0; i < Pages.Length; i++)
            {
                if (i != currentPageNumber && IsPageHasAnyOfObject(Pages[i], findObjects))
                {
                    isHasForPage[i] = true;
                }
                else
                {
                    isHasForPage[i] = false;
                }
            }

            // Checks pages before the current one.
            bool isHasBackwards = false;
            for (int i = 0; i < currentPageNumber; i++)
            {
                if (isHasForPage[i])
                {
                    isHasBackwards = true;
                    break;
                }
            }
            // Both buttons can be returned when matches lie on either side; an empty list means no
            // hint.
            if (isHasBackwards)
            {
                open.Add(new List<GameObject>() { _leftButton });
            }

            bool isHasForward = false;
            // Checks pages after the current one.
            for (int i = currentPageNumber + 1; i < Pages.Length; i++)
            {
                if (isHasForPage[i])
                {
                    isHasForward = true;
                    break;
                }
            }
            if (isHasForward)
            {
                open.Add(new List<GameObject>() { _rightButton });
            }

            return open;
        }

        /// <summary>
        /// Walks every object of every page and changes only those whose active state differs from
        /// what the current index wants.
        /// </summary>
        protected override void UpdatePage(bool isWithAnimation)
        {
            for (int i = 0; i < Pages.Length; i++)
            {
                foreach (GameObject go in Pages[i].PageGameObjects)
                {
                    // Only state changes are animated: pages already shown or hidden keep their
                    // state with no fade.
                    if (i == currentPageNumber)
                    {
                        // Show current page
                        if (!go.activeSelf)
                        {
                            // The object is activated first, since GetComponentsInChildren without
                            // the includeInactive flag skips inactive objects.
                            if (isWithAnimation)
                            {
                                go.SetActive(true);

                                // Each renderer is faded from alpha 0 to 1 over _timePageSwap.
                                SpriteRenderer[] spriteRenderers = go.GetComponentsInChildren<SpriteRenderer>();
                                for (int j = 0; j < spriteRenderers.Length; j++)
                                {
                                    ProgramAnimationsManager.AnimateSpriteAlpha(spriteRenderers[j], 0.0f, 1.0f, _timePageSwap);
                                }
                                UnityEngine.UI.Image[] images = go.GetComponentsInChildren<UnityEngine.UI.Image>();
                                for (int j = 0; j < images.Length; j++)
                                {
                                    ProgramAnimationsManager.AnimateImageAlpha(images[j], 0.0f, 1.0f, _timePageSwap);
                                }
                                TextMeshProUGUI[] texts = go.GetComponentsInChildren<TextMeshProUGUI>();
                                for (int j = 0; j < texts.Length; j++)
                                {
                                    ProgramAnimationsManager.AnimateTextAlpha(texts[j], 0.0f, 1.0f, _timePageSwap);
                                }
                            }
                            else
                            {
                                go.SetActive(true);
                            }
                        }
                    }
                    else
                    {
                        // Hide not current page
                        if (go.activeSelf)
                        {
                            if (isWithAnimation)
                            {
                                // The outgoing page stays active while its renderers fade from 1
                                // to 0.
                                SpriteRenderer[] spriteRenderers = go.GetComponentsInChildren<SpriteRenderer>();
                                for (int j = 0; j < spriteRenderers.Length; j++)
                                {
                                    ProgramAnimationsManager.AnimateSpriteAlpha(spriteRenderers[j], 1.0f, 0.0f, _timePageSwap);
                                }
                                UnityEngine.UI.Image[] images = go.GetComponentsInChildren<UnityEngine.UI.Image>();
                                for (int j = 0; j < images.Length; j++)
                                {
                                    ProgramAnimationsManager.AnimateImageAlpha(images[j], 1.0f, 0.0f, _timePageSwap);
                                }
                                TextMeshProUGUI[] texts = go.GetComponentsInChildren<TextMeshProUGUI>();
                                for (int j = 0; j < texts.Length; j++)
                                {
                                    ProgramAnimationsManager.AnimateTextAlpha(texts[j], 1.0f, 0.0f, _timePageSwap);
                                }

                                // Local copy so the delayed deactivation captures this page object
                                // rather than the loop variable.
                                var gameObj = go;
                                // Deactivation waits for the fade, so the fade-out stays visible.
                                ProgramAnimationsManager.StartTimer(_timePageSwap, () =>
                                {
                                    gameObj.SetActive(false);
                                });
                            }
                            else
                            {
                                go.SetActive(false);
                            }
                        }
                    }
                }

                // This block sits inside the per-page loop, so the timer and base update run once
                // per page, not once per switch.
                if (isWithAnimation)
                {
                    // The lock is set here and cleared when the timer ends.
                    _isPageSwapLock = true;
                    ProgramAnimationsManager.StartTimer(_timePageSwap, () =>
                    {
                        _isPageSwapLock = false;
                        base.UpdatePage(isWithAnimation);
                    });
                }
                else
                {
                    base.UpdatePage(isWithAnimation);
                }
            }

            // Text and buttons update at once, not when the fade ends.
            UpdateNumberPageText();
            UpdateButtons();
        }

        /// <summary>
        /// currentNumber mode writes only the 1-based index, e.g. "3"; the slash mode adds the page
        /// count.
        /// </summary>
        void UpdateNumberPageText()
        {
            if (_numberPageText != null)
            {
                if (_numberPageTextMode == NumberPageTextMode.currentNumber)
                {
                    // Display is 1-based, e.g. page index 2 of 5 shows "3/5".
                    _numberPageText.text = (currentPageNumber + 1).ToString();
                }
                else if (_numberPageTextMode == NumberPageTextMode.currentNumberSlashPageCount)
                {
                    _numberPageText.text = (currentPageNumber + 1).ToString() + "/" + Pages.Length.ToString();
                }
            }
        }

        /// <summary>
        /// At index 0 the left button is hidden, at the last index the right one; with a single
        /// page both are hidden.
        /// </summary>
        void UpdateButtons()
        {
            // The edge buttons are hidden rather than disabled, so a hint cannot point at a button
            // that would not move.
            _leftButton.SetActive(currentPageNumber > 0);
            _rightButton.SetActive(currentPageNumber < Pages.Length - 1);
        }

        /// <summary>
        /// Steps one page; true moves forward. E.g. with 4 pages at index 3, an increment gives 4,
        /// which clamps to 3, so nothing updates and no actions run.
        /// </summary>
        public void SwitchPage(bool isIncrement)
        {
            if (!_isPageSwapLock)
            {
                int _startPageNumber = currentPageNumber;
                if (isIncrement)
                {
                    currentPageNumber++;
                }
                else
                {
                    currentPageNumber--;
                }
                if (currentPageNumber >= Pages.Length)
                {
                    currentPageNumber = Pages.Length - 1;
                }
                else if (currentPageNumber < 0)
                {
                    currentPageNumber = 0;
                }

                // Actions run only when the page really changed, so clicking at an edge does
                // nothing.
                if (_startPageNumber != currentPageNumber)
                {
                    UpdatePage(true);
                    // The increment flag picks the right or left action list.
                    Executor.Execute(isIncrement ? SwapRightActionList : SwapLeftActionList, this.gameObject, null);
                }
            }
        }

        /// <summary>
        /// Returns true at the first page with a match.
        /// </summary>
        public override bool IsAnyPageHasAnyOfObject(List<GameObject> gameObjects)
        {
            bool isHasObj = false;
            for (int i = 0; i < Pages.Length; i++)
            {
                if (IsPageHasAnyOfObject(Pages[i], gameObjects))
                {
                    isHasObj = true;
                    break;
                }
            }
            return isHasObj;
        }

        /// <summary>
        /// Checks only the page at currentPageNumber.
        /// </summary>
        public override bool IsCurrentPageHasAnyOfObject(List<GameObject> gameObjects)
        {
            return IsPageHasAnyOfObject(Pages[currentPageNumber], gameObjects);
        }
    }
}
