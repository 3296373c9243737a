/*
 * Pans a root object across a grid of pages, where rows may differ in length, and four buttons
 * step the column or row. Init wires the buttons, builds a transform list for each page, stores it
 * both in the base GameObjectsOnPages and in a per-row GameObjectsOnMap, and then snaps to the
 * starting page. SwitchColumn and SwitchRow clamp the indices and call UpdatePage(true).
 * UpdatePage shows every page, animates the root to the target page's position, then hides all
 * pages but the current one and runs the base update. _isPageSwapLock drops switch requests while
 * a pan runs. Hints find the nearest matching page and return one direction button.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    /// <summary>
    /// Grid of pages, Pages indexed as [row][column]; rows may have different lengths and the view
    /// pans to each page's PosX and PosY.
    /// </summary>
    public class HOMapScroll : HOPagesBase
    {
        /// <summary>
        /// The moved object: its local x and y are set from the current page's PosX and negated
        /// PosY.
        /// </summary>
        [SerializeField]
        private GameObject _rootObject;
        /// <summary>
        /// After each of the four buttons' clicks, one random clip from this array is played; the
        /// default is empty.
        /// </summary>
        [SerializeField]
        private AudioClip[] _buttonSounds = new AudioClip[] { };

        [SerializeField]
        private GameObject _leftButton;
        [SerializeField]
        private GameObject _rightButton;
        [SerializeField]
        private GameObject _upButton;
        [SerializeField]
        private GameObject _downButton;
        /// <summary>
        /// Outer list is rows and inner wrapper is columns, always indexed [row][column]; hints
        /// read Pages[0], so at least one row is expected.
        /// </summary>
        [SerializeField]
        public List<Utilities.ListWrapper<PageForScroll>> Pages;
        /// <summary>
        /// Seconds the animated pan takes.
        /// </summary>
        [SerializeField]
        private float _timePageSwap = 0.2f;

        /// <summary>
        /// True from the start of an animated pan until its completion callback.
        /// </summary>
        private bool _isPageSwapLock;

        /// <summary>
        /// Both indices start at 0, so Init shows Pages[0][0] unless they are changed first.
        /// </summary>
        int currentColumnNumber;
        int currentRowNumber;

        /// <summary>
        /// One dictionary per row, mapping each page in that row to the same transform list object
        /// also stored in GameObjectsOnPages.
        /// </summary>
        public List<Dictionary<Page, List<Transform>>> GameObjectsOnMap;

        public override void Init()
        {
            if (isInited)
            {
                return;
            }
            isInited = true;

            base.Init();

            // Reuses a click component already on the button or adds one, so the listener always
            // has an event to attach to; left decrements the column.
            OnClickExecuteUnityEvent leftButton = _leftButton.GetComponent<OnClickExecuteUnityEvent>();
            if (leftButton == null)
            {
                leftButton = _leftButton.AddComponent<OnClickExecuteUnityEvent>();
            }
            leftButton.ExecutedUnityEvent.AddListener(() =>
            {
                SwitchColumn(false);
                // The sound plays after the switch call whether or not the page changed.
                Utilities.Helpers.PlayRandomEffectSoundFromArray(_buttonSounds);
            });

            OnClickExecuteUnityEvent rightButton = _rightButton.GetComponent<OnClickExecuteUnityEvent>();
            if (rightButton == null)
            {
                rightButton = _rightButton.AddComponent<OnClickExecuteUnityEvent>();
            }
            rightButton.ExecutedUnityEvent.AddListener(() =>
            {
                SwitchColumn(true);
                Utilities.Helpers.PlayRandomEffectSoundFromArray(_buttonSounds);
            });

            OnClickExecuteUnityEvent upButton = _upButton.GetComponent<OnClickExecuteUnityEvent>();
            if (upButton == null)
            {
                upButton = _upButton.AddComponent<OnClickExecuteUnityEvent>();
            }
            upButton.ExecutedUnityEvent.AddListener(() =>
            {
                // Up decrements the row index and down increments it.
                SwitchRow(false);
                Utilities.Helpers.PlayRandomEffectSoundFromArray(_buttonSounds);
            });

            OnClickExecuteUnityEvent downButton = _downButton.GetComponent<OnClickExecuteUnityEvent>();
            if (downButton == null)
            {
                downButton = _downButton.AddComponent<OnClickExecuteUnityEvent>();
            }
            downButton.ExecutedUnityEvent.AddListener(() =>
            {
                SwitchRow(true);
                Utilities.Helpers.PlayRandomEffectSoundFromArray(_buttonSounds);
            });

            // Create Dictionary for each gameobject
            GameObjectsOnPages = new Dictionary<Page, List<Transform>>();
            // Both maps are filled in one pass, and each page's list is added to both, so they
            // share the same List instance.
            GameObjectsOnMap = new List<Dictionary<Page, List<Transform>>>();
            for (int i = 0; i < Pages.Count; i++)
            {
                GameObjectsOnMap.Add(new Dictionary<Page, List<Transform>>());
                for (int j = 0; j < Pages[i].Count; j++)
                {
                    List<Transform> objToFind = new List<Transform>();

                    foreach (GameObject go in Pages[i][j].PageGameObjects)
                    {
                        // Includes each page object itself and all its children, inactive ones
                        // too, so nested targets match.
                        Transform[] tArr = go.transform.GetComponentsInChildren<Transform>(true);
                        objToFind.AddRange(tArr);
                    }
                    GameObjectsOnMap[i].Add(Pages[i][j], objToFind);
                    GameObjectsOnPages.Add(Pages[i][j], objToFind);
                }
            }

            // Non-animated, so the first page is placed at once and only its objects stay active.
            UpdatePage(false);
        }

        /// <summary>
        /// Scans every page in row-major order; because of the strict less-than, ties keep the
        /// earliest page. E.g. at row 1, column 0, matches at (0,2) give distance 3 and at (2,1)
        /// give distance 2, so (2,1) wins and the down button is returned. A single one-element
        /// list is always returned.
        /// </summary>
        public override List<List<GameObject>> GetHintPositionsForObjects(List<GameObject> findObjects)
        {
            // Start value above any reachable Manhattan distance on the grid, so the first
            // matching page always wins.
            int minDistance = Pages.Count * Pages[0].Count;
            int distance;
            // Defaults are the current page, so with no match endY equals the current row and the
            // column branch runs.
            int endX = currentColumnNumber;
            int endY = currentRowNumber;
            for (int rowNum = 0; rowNum < Pages.Count; rowNum++)
            {
                for (int colNum = 0; colNum < Pages[rowNum].Count; colNum++)
                {
                    if (IsPageHasAnyOfObject(Pages[rowNum][colNum], findObjects))
                    {
                        distance = System.Math.Abs(rowNum - currentRowNumber) + System.Math.Abs(colNum - currentColumnNumber);
                        if (distance < minDistance)
                        {
                            minDistance = distance;
                            endY = rowNum;
                            endX = colNum;
                        }
                    }
                }
            }

            // Rows are resolved before columns: the hint points up or down until the row matches,
            // then left or right. With no match, or a match on the current page, it points at the
            // right button.
            if (System.Math.Abs(endY - currentRowNumber) > 0)
            {
                List<List<GameObject>> open = new List<List<GameObject>>();
                // A target row above the current one needs the up button, since up decrements the
                // row.
                open.Add(new List<GameObject>() { currentRowNumber > endY ? _upButton : _downButton });
                return open;
            }
            else
            {
                List<List<GameObject>> open = new List<List<GameObject>>();
                open.Add(new List<GameObject>() { currentColumnNumber > endX ? _leftButton : _rightButton });
                return open;
            }
        }

        /// <summary>
        /// Moves the root to the current page's position, either as a timed pan or as an instant
        /// snap, and ends with the current page alone visible.
        /// </summary>
        protected override void UpdatePage(bool isWithAnimation)
        {
            // Only x and y change; z keeps its current value.
            Vector3 endPos = _rootObject.transform.localPosition;

            // PosY is negated, so a page with PosY 768 puts the root at y -768.
            endPos.x = Pages[currentRowNumber][currentColumnNumber].PosX;
            endPos.y = -Pages[currentRowNumber][currentColumnNumber].PosY;

            // Runs after the move: hides every page and shows only the target one, then refreshes
            // inputs through the base.
            System.Action functionEnd = () =>
            {
                // Setting the final position here makes the instant path snap and leaves the
                // animated path exactly on target.
                _rootObject.transform.localPosition = endPos;
                for (int i = 0; i < Pages.Count; i++)
                {
                    for (int j = 0; j < Pages[i].Count; j++)
                    {
                        foreach (GameObject go in Pages[i][j].PageGameObjects)
                        {
                            go.SetActive(false);
                        }
                    }
                }

                foreach (GameObject go in Pages[currentRowNumber][currentColumnNumber].PageGameObjects)
                {
                    go.SetActive(true);
                }

                // The base update receives the same animation flag.
                base.UpdatePage(isWithAnimation);
            };

            // All pages are shown during the pan so neighbouring pages slide into view instead of
            // blank space.
            for (int i = 0; i < Pages.Count; i++)
            {
                for (int j = 0; j < Pages[i].Count; j++)
                {
                    foreach (GameObject go in Pages[i][j].PageGameObjects)
                    {
                        go.SetActive(true);
                    }
                }
            }

            if (isWithAnimation)
            {
                // Blocks further row or column switches until the pan ends; LockController blocks
                // other input.
                _isPageSwapLock = true;
                // The lock is keyed by this instance and is released in the completion callback
                // before functionEnd runs.
                LockController.Instance.Lock(this);
                // Starts from the root's present local position, so a pan begun mid-way still ends
                // on the target.
                ProgramAnimationsManager.AnimateLocalPosition(_rootObject.transform,
                    _rootObject.transform.localPosition,
                    endPos,
                    _timePageSwap,
                    () =>
                    {
                        _isPageSwapLock = false;
                        LockController.Instance.UnLock(this);
                        functionEnd();
                    });
            }
            else
            {
                functionEnd();
            }
        }

        /// <summary>
        /// Steps one column within the current row; true moves to a higher column. E.g. in a row of
        /// 3 pages at column 2, an increment gives 3, which clamps back to 2, so no update runs.
        /// </summary>
        public void SwitchColumn(bool isIncrement)
        {
            if (!_isPageSwapLock)
            {
                int _startColumnNumber = currentColumnNumber;
                if (isIncrement)
                {
                    currentColumnNumber++;
                }
                else
                {
                    currentColumnNumber--;
                }
                // The column is clamped to the length of the current row, so stepping past either
                // edge leaves the page unchanged and nothing animates.
                if (currentColumnNumber >= Pages[currentRowNumber].Count)
                {
                    currentColumnNumber = Pages[currentRowNumber].Count - 1;
                }
                else if (currentColumnNumber < 0)
                {
                    currentColumnNumber = 0;
                }

                if (_startColumnNumber != currentColumnNumber)
                {
                    UpdatePage(true);
                }
            }
        }

        /// <summary>
        /// Steps one row, clamps it, then re-clamps the column. E.g. from column 3 of a 4-page row
        /// to a 2-page row, the column becomes 1.
        /// </summary>
        public void SwitchRow(bool isIncrement)
        {
            if (!_isPageSwapLock)
            {
                int _startRowNumber = currentRowNumber;
                if (isIncrement)
                {
                    currentRowNumber++;
                }
                else
                {
                    currentRowNumber--;
                }
                // Rows are clamped the same way; after a row change the column is re-clamped
                // to the length of the new row.
                if (currentRowNumber >= Pages.Count)
                {
                    currentRowNumber = Pages.Count - 1;
                }
                else if (currentRowNumber < 0)
                {
                    currentRowNumber = 0;
                }
                // Only the upper bound is checked, because the column cannot be negative here.
                if (currentColumnNumber >= Pages[currentRowNumber].Count)
                {
                    currentColumnNumber = Pages[currentRowNumber].Count - 1;
                }

                // Only the row is compared: with the row unchanged the re-clamp cannot move the
                // column.
                if (_startRowNumber != currentRowNumber)
                {
                    UpdatePage(true);
                }
            }
        }

        /// <summary>
        /// True when any page in the grid matches.
        /// </summary>
        public override bool IsAnyPageHasAnyOfObject(List<GameObject> gameObjects)
        {
            bool isHasObj = false;
            for (int i = 0; i < Pages.Count; i++)
            {
                for (int j = 0; j < Pages[i].Count; j++)
                {
                    if (IsPageHasAnyOfObject(Pages[i][j], gameObjects))
                    {
                        isHasObj = true;
                        // This break leaves only the column loop; later rows are still scanned but
                        // cannot undo a true result.
                        break;
                    }
                }
            }
            return isHasObj;
        }

        /// <summary>
        /// Checks only the page at the current row and column.
        /// </summary>
        public override bool IsCurrentPageHasAnyOfObject(List<GameObject> gameObjects)
        {
            return IsPageHasAnyOfObject(Pages[currentRowNumber][currentColumnNumber], gameObjects);
        }

        /// <summary>
        /// A page with a pan target in root-local units.
        /// </summary>
        [System.Serializable]
        public class PageForScroll : Page
        {
            public float PosX;
            public float PosY;
        }
    }
}
