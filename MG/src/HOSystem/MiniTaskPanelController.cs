/*
 * Drives a UI panel whose root shows one of three contents: a column of task labels, a scrolling
 * column of item cells, or one block of rich text, as recorded in the static _currentPanelMode.
 * Init must run first so the big label's designed margin and the default color tags are captured.
 * Each Load method or ShowBigText then clears the previous content and fills its own dictionary
 * keyed by task name. Callers report progress through CompleteTask, SetTaskCount and the lock
 * methods, which redraw through UpdateTaskCountIndication and, for items, re-lay out the visible
 * window through UpdateCells. Show and Hide reparent root and fade it through one stored
 * coroutine, and the end of Hide's fade clears the panel and restores the default fonts.
 */
using System.Collections;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace HOSystem
{
    public class MiniTaskPanelController : MonoBehaviour
    {
        [Header("Panel Roots")]
        [SerializeField] private CanvasGroup _taskAndItemRoot;
        [SerializeField] private CanvasGroup _bigTextRoot;

        [SerializeField] [Header("Task Panel Settings")]
        private Transform _labelsRoot;

        [SerializeField] private GameObject _labelPrefab;
        /// <summary>
        /// Index of the item cell drawn in the top slot. UpdateCells shifts every cell up by this
        /// amount, and UpdateTaskCountIndication clamps it down when cells are removed.
        /// </summary>
        private int _currentOffset = 0;
        [SerializeField] private GameObject _lockSpritePrefab;
        [SerializeField] private GameObject _counterPrefab;

        /// <summary>
        /// Static. When LoadItemPanelWithoutCopy sets it, ClearPanel hands the borrowed cells back
        /// to this transform instead of destroying them, then resets it to null.
        /// </summary>
        private static Transform _parentForDetachAfterFind;

        [SerializeField] [Header("Big Text")] private TMPro.TextMeshProUGUI _labelBig;

        [Header("Colors")] [SerializeField] private Color _defaultColor = UnityEngine.Color.white;
        [SerializeField] private Color _lockColor = UnityEngine.Color.magenta;
        [SerializeField] private Color _completeColor = UnityEngine.Color.grey;
        [SerializeField] private Color _activeColor = UnityEngine.Color.green;

        [Header("Other")] public GameObject root;

        [SerializeField] private Image[] _panelsBacks;

        [SerializeField] private TMPro.TMP_FontAsset _defaultFont;
        /// <summary>
        /// Captured from the big label's margin in Init, so the default-font branch of
        /// SetNewFontValues can restore the margin that custom FontSettings replaced.
        /// </summary>
        private UnityEngine.Vector4 _defaultTextFieldSize = new UnityEngine.Vector4(0, 0, 0, 0);

        /// <summary>
        /// The running fade started by AnimatePanelAlpha; Show, Hide and HideImmediately stop it
        /// before acting, so two fades do not overlap and a pending end callback is dropped.
        /// </summary>
        private Coroutine _currentCoroutine;

        /// <summary>
        /// Number of item cells visible at once; UpdateCells scales every cell outside this window
        /// to zero.
        /// </summary>
        [Header("Item Panel Settings")] public int CellsCount = 3;

        /// <summary>
        /// Static mode flag shared by all instances. The update methods branch on it, so calls made
        /// in TEXTMODE or NULL mode fall through without effect.
        /// </summary>
        private static HOMINIPANELMODE _currentPanelMode = HOMINIPANELMODE.NULL;
        private static Dictionary<string, TaskPanelObject> _taskPanelObjects = new Dictionary<string, TaskPanelObject>();

        private Dictionary<string, ItemPanelObject> _itemPanelObjects =
            new Dictionary<string, ItemPanelObject>();

        /// <summary>
        /// Static map from the &lt;type=...&gt; tags used in big text to TextMeshPro color tags;
        /// SetNewFontValues rebuilds it and ShowBigText applies it.
        /// </summary>
        private static Dictionary<string, string> _swapWords = new Dictionary<string, string>();


        private bool _isShown = false;

        /// <summary>
        /// Set by each load and put back to true by ClearPanel. They decide whether ' xN' counters
        /// and lock colors or sprites are drawn.
        /// </summary>
        private bool _isTaskCountIndicatorsVisibleInPanel = true;
        private bool _isTaskLockIndicatorsVisibleInPanel = true;

        public bool IsShown
        {
            get { return _isShown; }
        }

        public void Show(MiniTaskPanelSettings panelSettings = null)
        {
            // The panel is marked shown at once, before the fade; Hide clears the flag only when
            // its own fade has finished.
            _isShown = true;
            // A stopped fade never runs its end callback, and a Hide fade would have reset the
            // fonts there, so the reset is done here instead.
            if (_currentCoroutine != null)
            {
                StopCoroutine(_currentCoroutine);
                SetNewFontValues();
            }

            root.SetActive(true);

            if (panelSettings == null)
            {
                // Without settings the panel goes under the current HO controller's miniPanelRoot;
                // the cast requires HOManager.CurrentHO to be a MiniHOController.
                root.transform.SetParent(((MiniHOController)HOManager.CurrentHO).miniPanelRoot);
            }
            else
            {
                foreach (Image panelsBack in _panelsBacks)
                {
                    panelsBack.color = panelSettings.ShowPanelBackground ? Color.white : new Color(255, 255, 255, 0);
                }

                // Unity's implicit bool on Transform picks the settings' root when one is
                // assigned, and otherwise the controller's miniPanelRoot.
                root.transform.SetParent(panelSettings.PanelPositionRoot
                    ? panelSettings.PanelPositionRoot
                    : ((MiniHOController)HOManager.CurrentHO).miniPanelRoot);

                if (panelSettings.FontSettings != null)
                {
                    SetNewFontValues(panelSettings.FontSettings);
                }
            }


            // The local transform is reset so the panel sits at its new parent's origin at unit
            // scale, whatever it had under the previous parent.
            root.transform.localPosition = new UnityEngine.Vector3(0f, 0f, 0f);
            root.transform.localScale = new UnityEngine.Vector3(1f, 1f, 1f);
            root.transform.localRotation = UnityEngine.Quaternion.Euler(0, 0, 0);

            // Fades in over 0.3 seconds. The 'ho' tutorial check is queued only when the fade
            // completes, so an interrupted fade skips it.
            AnimatePanelAlpha(root.GetComponent<CanvasGroup>(), 0f, 1f, 0.3f,
                () =>
                {
                    InterfaceController.Instance.AddRequest(InterfaceController.Instance.Tutorials.CheckForTutorial("ho"));
                });
        }


        public void Hide()
        {
            // During the 0.3 second fade the panel stays marked shown and keeps its content; the
            // callback below runs only if the fade finishes without being stopped by a later Show.
            if (_currentCoroutine != null)
                StopCoroutine(_currentCoroutine);
            AnimatePanelAlpha(root.GetComponent<CanvasGroup>(), 1f, 0f, 0.3f, () =>
            {
                // Root returns under this controller, so it no longer follows the parent it was
                // given in Show.
                root.transform.SetParent(this.transform);
                root.transform.localPosition = new UnityEngine.Vector3(0f, 0f, 0f);
                root.transform.localScale = new UnityEngine.Vector3(1f, 1f, 1f);
                root.SetActive(false);

                ClearPanel();
                SetNewFontValues();
                _isShown = false;
            });
        }


        public void HideImmediately()
        {
            if (_currentCoroutine != null)
                StopCoroutine(_currentCoroutine);
            // Same teardown as the end of Hide, done at once without a fade.
            root.GetComponent<CanvasGroup>().alpha = 0.0f;
            root.transform.SetParent(this.transform);
            root.transform.localPosition = new UnityEngine.Vector3(0f, 0f, 0f);
            root.transform.localScale = new UnityEngine.Vector3(1f, 1f, 1f);
            root.SetActive(false);

            ClearPanel();
            SetNewFontValues();
            _isShown = false;
        }

        /// <summary>
        /// Rebuilds the tag swap map and the big label's look, from the serialized defaults when no
        /// FontSettings is passed (the !data test) or from the given data otherwise. Only the
        /// default branch resets the backgrounds to white; with data, the backgrounds keep whatever
        /// Show set. Example: the default green _activeColor maps '&lt;type=active&gt;' to
        /// '&lt;color=#00FF00FF&gt;'.
        /// </summary>
        private void SetNewFontValues(FontSettings data = null)
        {
            _swapWords.Clear();
            if (!data)
            {
                _swapWords["<type=complete>"] = "<color=#" + UnityEngine.ColorUtility.ToHtmlStringRGBA(_completeColor) + ">";
                _swapWords["<type=active>"] = "<color=#" + UnityEngine.ColorUtility.ToHtmlStringRGBA(_activeColor) + ">";
                _swapWords["<type=lock>"] = "<color=#" + UnityEngine.ColorUtility.ToHtmlStringRGBA(_lockColor) + ">";
                _swapWords["</type>"] = "</color>";
                _labelBig.color = _defaultColor;
                _labelBig.font = _defaultFont;
                _labelBig.margin = _defaultTextFieldSize;
                foreach (Image panelsBack in _panelsBacks)
                {
                    panelsBack.color = UnityEngine.Color.white;
                }

                return;
            }

            _swapWords["<type=complete>"] = "<color=#" + ColorUtility.ToHtmlStringRGBA(data.CompleteColor) + ">";
            _swapWords["<type=active>"] = "<color=#" + ColorUtility.ToHtmlStringRGBA(data.ActiveColor) + ">";
            _swapWords["<type=lock>"] = "<color=#" + ColorUtility.ToHtmlStringRGBA(data.LockColor) + ">";
            _swapWords["</type>"] = "</color>";
            _labelBig.color = data.DefaultColor;
            _labelBig.font = data.Font;
            _labelBig.margin = data.FieldSize;
        }

        public void Init()
        {
            // The margin must be read before SetNewFontValues writes _defaultTextFieldSize back
            // into it; in the other order the label's designed margin would be overwritten with
            // zeros.
            _defaultTextFieldSize = _labelBig.margin;
            SetNewFontValues();
            // The panel starts inactive with both content roots transparent, and stays so until
            // Show and a Load method or ShowBigText.
            root.SetActive(false);
            _taskAndItemRoot.alpha = 0f;
            _bigTextRoot.alpha = 0f;
        }

        /// <summary>
        /// Builds one label per task, stacked evenly top to bottom in _labelsRoot, and records each
        /// under its TaskName; a duplicate TaskName makes Dictionary.Add throw.
        /// </summary>
        public void LoadTaskPanel(string hoName, List<HOTask> taskList, bool isTaskCountIndicatorsVisibleInPanel = true,
            bool isTaskLockIndicatorsVisibleInPanel = true)
        {
            ClearPanel();
            _isTaskCountIndicatorsVisibleInPanel = isTaskCountIndicatorsVisibleInPanel;
            _isTaskLockIndicatorsVisibleInPanel = isTaskLockIndicatorsVisibleInPanel;

            _taskAndItemRoot.alpha = 1f;

            _currentPanelMode = HOMINIPANELMODE.TASKMODE;
            // A fresh dictionary replaces the old one; ClearPanel above has already destroyed the
            // old labels.
            _taskPanelObjects = new Dictionary<string, TaskPanelObject>();

            int objCount = taskList.Count;
            float rectHeight = _labelsRoot.GetComponent<RectTransform>().rect.height;

            for (int i = 0; i < objCount; i++)
            {
                GameObject newLabel = Instantiate(_labelPrefab, _labelsRoot);

                float x = 0;
                // Each label sits at the centre of one of objCount equal slots. Example: height
                // 300 with 3 tasks gives slots of 100 and y = 100, 0, -100. An empty list creates
                // no labels, so the division by zero is never evaluated.
                float y = rectHeight / 2 - (0.5f + i) * (rectHeight / objCount);

                newLabel.transform.localPosition = new UnityEngine.Vector3(x, y, 0);
                newLabel.name = taskList[i].TaskName + "LabelText";

                string text = taskList[i].TaskNameLocalizedString;
                // A null or empty localized name falls back to the table 'level_ho_tasks' with the
                // key 'tsk_<hoName>_<TaskName>'.
                if (text == null || text == "")
                {
                    text = LocalizationController.GetLocalizedString("level_ho_tasks", "tsk_" + hoName +
                        "_" + taskList[i].TaskName);
                }

                int count = taskList[i].ListTaskGameObjects.Count;

                // Counts above 1 show as a suffix only when count indicators are on, e.g. 'Key
                // x3'.
                if (count > 1 && _isTaskCountIndicatorsVisibleInPanel)
                    newLabel.GetComponent<TMPro.TextMeshProUGUI>().text = text + " x" + count.ToString();
                else newLabel.GetComponent<TMPro.TextMeshProUGUI>().text = text;

                newLabel.GetComponent<TMPro.TextMeshProUGUI>().color = _defaultColor;


                // The localized text is stored so UpdateTaskCountIndication can rebuild the label
                // without the old suffix.
                TaskPanelObject taskPanelObject = new TaskPanelObject(newLabel, count, false, true, text);

                _taskPanelObjects.Add(taskList[i].TaskName, taskPanelObject);
            }
        }

        /// <summary>
        /// For each task, clones a scene object named '&lt;TaskName&gt;ItemPanelObject' into
        /// _labelsRoot and adds a hidden lock sprite and a counter. GameObject.Find sees only
        /// active objects, and a task with no match gets no entry, so later calls for it log a
        /// warning.
        /// </summary>
        public void LoadItemPanel(string hoName, List<HOTask> taskList, bool isTaskCountIndicatorsVisibleInPanel = true,
            bool isTaskLockIndicatorsVisibleInPanel = true)
        {
            ClearPanel();
            _isTaskCountIndicatorsVisibleInPanel = isTaskCountIndicatorsVisibleInPanel;
            _isTaskLockIndicatorsVisibleInPanel = isTaskLockIndicatorsVisibleInPanel;

            _taskAndItemRoot.alpha = 1f;

            _currentPanelMode = HOMINIPANELMODE.ITEMMODE;
            _itemPanelObjects = new Dictionary<string, ItemPanelObject>();

            int taskCount = taskList.Count;

            for (int i = 0; i < taskCount; i++)
            {
                GameObject itemPanelObject = GameObject.Find(taskList[i].TaskName + "ItemPanelObject");
                if (itemPanelObject)
                {
                    GameObject newItemCell = Instantiate(itemPanelObject, _labelsRoot);
                    HOManager.SetVisibleGameObject(newItemCell, true);
                    GameObject lockSprite = Instantiate(_lockSpritePrefab, newItemCell.transform);
                    lockSprite.name = taskList[i].TaskName + "LockSprite";
                    lockSprite.SetActive(false);

                    int count = taskList[i].ListTaskGameObjects.Count;

                    GameObject counter = Instantiate(_counterPrefab, newItemCell.transform);
                    counter.name = taskList[i].TaskName + "Counter";
                    if (count > 1 && _isTaskCountIndicatorsVisibleInPanel)
                    {
                        counter.SetActive(true);
                        counter.GetComponent<TMPro.TextMeshProUGUI>().text = "x" + count.ToString();
                    }
                    else
                    {
                        counter.SetActive(false);
                    }

                    // Clones always use the text counter and no fill image. Their current
                    // localScale is stored so UpdateCells can restore it after hiding cells at
                    // zero scale.
                    ItemPanelObject newItemPanelObject = new ItemPanelObject(newItemCell,
                        ItemPanelController.ItemPanelElementCounterMode.StandartText, count, counter, false,
                        lockSprite, newItemCell.transform.localScale, null, true);

                    _itemPanelObjects.Add(taskList[i].TaskName, newItemPanelObject);
                }
            }

            // Snaps every cell into its slot without animation; cells beyond CellsCount start at
            // zero scale.
            UpdateCells(false);
        }

        /// <summary>
        /// Uses the caller's cell objects directly instead of clones, moving them into _labelsRoot,
        /// and stores parentForDetachAfterFind so ClearPanel gives them back rather than destroying
        /// them. Each element shows its progress either as a text counter or as a fill image.
        /// </summary>
        public void LoadItemPanelWithoutCopy(string hoName, List<ItemPanelController.ItemPanelElementInfo> taskList,
            Transform parentForDetachAfterFind, bool isTaskCountIndicatorsVisibleInPanel = true,
            bool isTaskLockIndicatorsVisibleInPanel = true)
        {
            ClearPanel();
            _isTaskCountIndicatorsVisibleInPanel = isTaskCountIndicatorsVisibleInPanel;
            _isTaskLockIndicatorsVisibleInPanel = isTaskLockIndicatorsVisibleInPanel;

            _taskAndItemRoot.alpha = 1f;

            _currentPanelMode = HOMINIPANELMODE.ITEMMODE;
            _itemPanelObjects = new Dictionary<string, ItemPanelObject>();

            int taskCount = taskList.Count;

            _parentForDetachAfterFind = parentForDetachAfterFind;

            for (int i = 0; i < taskCount; i++)
            {
                GameObject newItemCell = taskList[i].TaskItemPanelObject;
                // With worldPositionStays false the cell keeps its local values instead of its
                // world position.
                newItemCell.transform.SetParent(_labelsRoot, false);
                newItemCell.SetActive(true);

                // The lock sprite and counter are named after the task because ClearPanel finds
                // and destroys them by these names when it returns a borrowed cell.
                GameObject lockSprite = Instantiate(_lockSpritePrefab, newItemCell.transform);
                lockSprite.name = taskList[i].TaskName + "LockSprite";
                lockSprite.SetActive(false);

                int count = taskList[i].TaskGameObjectsCount;

                Image fill = taskList[i].FillImage;
                // Stays null in fill mode, so CountGameObjects may only be read for text-mode
                // cells, as UpdateTaskCountIndication does.
                GameObject counter = null;

                if (taskList[i].CounterMode == ItemPanelController.ItemPanelElementCounterMode.StandartText)
                {
                    counter = Instantiate(_counterPrefab, newItemCell.transform);
                    counter.name = taskList[i].TaskName + "Counter";
                    if (count > 1 && _isTaskCountIndicatorsVisibleInPanel)
                    {
                        counter.SetActive(true);
                        counter.GetComponent<TMPro.TextMeshProUGUI>().text =
                            "x" + count.ToString();
                    }
                    else
                    {
                        counter.SetActive(false);
                    }
                }
                else if (taskList[i].CounterMode == ItemPanelController.ItemPanelElementCounterMode.FillImage)
                {
                    // Without a given fill image, the first descendant named '<cellName>_fill' is
                    // used; GetComponentsInChildren also returns the cell itself and skips
                    // inactive children. If nothing matches, fill stays null and the cell shows no
                    // progress.
                    if (fill == null)
                    {
                        Transform[] itemModelTransforms = newItemCell.GetComponentsInChildren<Transform>();
                        for (int j = 0; j < itemModelTransforms.Length; j++)
                        {
                            if (itemModelTransforms[j].name == newItemCell.name + "_fill")
                            {
                                fill = itemModelTransforms[j].GetComponent<Image>();
                                break;
                            }
                        }
                    }

                    if (fill != null)
                    {
                        // The image is forced to Filled type and emptied, so progress reads 0
                        // until the first find.
                        fill.type = Image.Type.Filled;
                        if (taskList[i].FillMode == ItemPanelController.FillMode.Vertical)
                        {
                            fill.fillMethod = Image.FillMethod.Vertical;
                        }
                        else //ItemPanelController.FillMode.Horizontal
                        {
                            fill.fillMethod = Image.FillMethod.Horizontal;
                        }

                        fill.fillAmount = 0f;
                    }
                }

                // Fill-mode cells get a null counter, and the removal flag is taken from the
                // element info.
                ItemPanelObject newItemPanelObject = new ItemPanelObject(newItemCell, taskList[i].CounterMode,
                    count, counter, false, lockSprite, newItemCell.transform.localScale, fill,
                    taskList[i].IsRemoveFromPanelAfterFullFill);

                _itemPanelObjects.Add(taskList[i].TaskName, newItemPanelObject);
            }

            UpdateCells(false);
        }

        /// <summary>
        /// Shows rich text instead of the list after replacing each tag through _swapWords. With
        /// default colors, '&lt;type=lock&gt;Door&lt;/type&gt;' becomes
        /// '&lt;color=#FF00FFFF&gt;Door&lt;/color&gt;'.
        /// </summary>
        public void ShowBigText(string text)
        {
            ClearPanel();
            _bigTextRoot.alpha = 1f;
            _currentPanelMode = HOMINIPANELMODE.TEXTMODE;
            foreach (var swapWord in _swapWords)
            {
                text = text.Replace(swapWord.Key, swapWord.Value);
            }

            _labelBig.enabled = true;
            _labelBig.text = text;
        }

        /// <summary>
        /// Records one found object for the task. In task mode the sound plays only on the step
        /// that reaches exactly zero and only when animated; further calls push the count below
        /// zero, which leaves the label unchanged. In item mode the indicator update may remove the
        /// cell, and the relayout then moves the remaining cells into place.
        /// </summary>
        public void CompleteTask(string taskName, bool isWithAnimation)
        {
            if (_currentPanelMode == HOMINIPANELMODE.TASKMODE)
            {
                if (_taskPanelObjects.ContainsKey(taskName))
                {
                    _taskPanelObjects[taskName].Count--;
                    if (_taskPanelObjects[taskName].Count == 0)
                    {
                        if (isWithAnimation)
                        {
                            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.holist_sfx);
                        }
                    }

                    UpdateTaskCountIndication(taskName);
                    return;
                }
                else
                {
                    Debug.LogWarning("Not found TaskPanelObject for task '" + taskName + "' in MiniTaskPanel!");
                }
            }
            else if (_currentPanelMode == HOMINIPANELMODE.ITEMMODE)
            {
                if (_itemPanelObjects.ContainsKey(taskName))
                {
                    _itemPanelObjects[taskName].Count--;

                    UpdateTaskCountIndication(taskName);
                    UpdateCells(isWithAnimation);
                    return;
                }
                else
                {
                    Debug.LogWarning("Not found ItemPanelObject for task '" + taskName + "' in MiniItemPanel!");
                }
            }
        }

        /// <summary>
        /// Overwrites the remaining count instead of decrementing it, and in item mode does not
        /// call UpdateCells.
        /// </summary>
        public void SetTaskCount(string taskName, int count)
        {
            if (_currentPanelMode == HOMINIPANELMODE.TASKMODE)
            {
                if (_taskPanelObjects.ContainsKey(taskName))
                {
                    // The old count is checked before it is overwritten, so the sound plays once
                    // on the change from nonzero to zero, and not again for repeated zeros.
                    if (_taskPanelObjects[taskName].Count != 0 && count == 0)
                    {
                        StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.holist_sfx);
                    }

                    _taskPanelObjects[taskName].Count = count;
                    UpdateTaskCountIndication(taskName);
                    return;
                }
            }
            else if (_currentPanelMode == HOMINIPANELMODE.ITEMMODE)
            {
                if (_itemPanelObjects.ContainsKey(taskName))
                {
                    _itemPanelObjects[taskName].Count = count;
                    UpdateTaskCountIndication(taskName);
                }
            }
        }

        /// <summary>
        /// Redraws one task's progress from its stored Count. Callers must check the key first,
        /// because the dictionary indexers throw KeyNotFoundException for unknown names. A negative
        /// count matches no branch and changes nothing.
        /// </summary>
        private void UpdateTaskCountIndication(string taskName)
        {
            if (_currentPanelMode == HOMINIPANELMODE.TASKMODE)
            {
                var rootGameObject = _taskPanelObjects[taskName].RootGameObjects;

                if (_taskPanelObjects[taskName].Count > 1)
                {
                    var textMeshProUgui = rootGameObject.GetComponent<TMPro.TextMeshProUGUI>();
                    // The text is rebuilt from the stored name so the old suffix is replaced, e.g.
                    // 'Key x3' becomes 'Key x2'.
                    textMeshProUgui.text = _taskPanelObjects[taskName].TaskNameLocalizedString;
                    if (_isTaskCountIndicatorsVisibleInPanel)
                        textMeshProUgui.text += " x" + _taskPanelObjects[taskName].Count.ToString();
                }
                else if (_taskPanelObjects[taskName].Count == 1)
                {
                    var textMeshProUgui = rootGameObject.GetComponent<TMPro.TextMeshProUGUI>();
                    textMeshProUgui.text = _taskPanelObjects[taskName].TaskNameLocalizedString;
                }
                else if (_taskPanelObjects[taskName].Count == 0)
                {
                    // At zero only the color changes, to the complete color, replacing any lock
                    // color; the text keeps its last form.
                    var textMeshProUgui = rootGameObject.GetComponent<TMPro.TextMeshProUGUI>();
                    textMeshProUgui.color = _completeColor;
                }
            }
            else if (_currentPanelMode == HOMINIPANELMODE.ITEMMODE)
            {
                ItemPanelObject itemPanelObject = _itemPanelObjects[taskName];


                if (itemPanelObject.CounterMode == ItemPanelController.ItemPanelElementCounterMode.StandartText)
                {
                    if (itemPanelObject.Count > 1)
                    {
                        if (_isTaskCountIndicatorsVisibleInPanel)
                        {
                            var objGameObject = itemPanelObject.CountGameObjects;

                            objGameObject.GetComponent<TMPro.TextMeshProUGUI>().text =
                                "x" + itemPanelObject.Count.ToString();
                        }
                        else
                        {
                            itemPanelObject.CountGameObjects.SetActive(false);
                        }
                    }
                    else if (itemPanelObject.Count == 1)
                    {
                        itemPanelObject.CountGameObjects.SetActive(false);
                    }
                    else if (itemPanelObject.Count == 0)
                    {
                        // A finished text-mode cell is hidden and dropped from the dictionary,
                        // which shortens the list that UpdateCells lays out.
                        itemPanelObject.RootGameObjects.SetActive(false);

                        _itemPanelObjects.Remove(taskName);

                        // The scroll offset is clamped to the last full window. Example: 5 cells,
                        // CellsCount 3, offset 2; after a removal, 4 cells give maxOffset 1, so
                        // the offset becomes 1. With fewer cells than CellsCount it becomes 0.
                        int maxOffset = _itemPanelObjects.Count - CellsCount;
                        if (maxOffset < 0)
                            maxOffset = 0;

                        if (_currentOffset > maxOffset)
                        {
                            _currentOffset = maxOffset;
                        }
                    }
                }
                else if (itemPanelObject.CounterMode == ItemPanelController.ItemPanelElementCounterMode.FillImage)
                {
                    if (itemPanelObject.FillImage != null)
                    {
                        // The fill shows the fraction found. Example: StartCount 4 and Count 1
                        // give 1 - 1/4 = 0.75.
                        itemPanelObject.FillImage.fillAmount = 1f -
                                                               (float)itemPanelObject.Count /
                                                               (float)itemPanelObject.StartCount;
                    }

                    // Fill cells are removed at zero only when their removal flag is set;
                    // otherwise they stay full in place.
                    if (itemPanelObject.Count == 0 && itemPanelObject.IsRemoveFromPanelAfterFullFill)
                    {
                        itemPanelObject.RootGameObjects.SetActive(false);

                        _itemPanelObjects.Remove(taskName);

                        int maxOffset = _itemPanelObjects.Count - CellsCount;
                        if (maxOffset < 0)
                            maxOffset = 0;

                        if (_currentOffset > maxOffset)
                        {
                            _currentOffset = maxOffset;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Marks a task locked. The lock color or sprite appears only while the task still has
        /// objects left and lock indicators are on, so a completed task keeps its completed look.
        /// </summary>
        public void SetTaskLock(string taskName)
        {
            if (_currentPanelMode == HOMINIPANELMODE.TASKMODE)
            {
                if (_taskPanelObjects.ContainsKey(taskName))
                {
                    _taskPanelObjects[taskName].IsLock = true;

                    if (_taskPanelObjects[taskName].Count > 0 && _isTaskLockIndicatorsVisibleInPanel)
                    {
                        _taskPanelObjects[taskName].RootGameObjects.GetComponent<TMPro.TextMeshProUGUI>().color =
                            _lockColor;
                    }
                }
                else
                {
                    Debug.LogWarning("Not found TaskPanelObject for task '" + taskName + "' in MiniTaskPanel!");
                    return;
                }
            }
            else if (_currentPanelMode == HOMINIPANELMODE.ITEMMODE)
            {
                if (_itemPanelObjects.ContainsKey(taskName))
                {
                    _itemPanelObjects[taskName].IsLock = true;
                    if (_itemPanelObjects[taskName].Count > 0 && _isTaskLockIndicatorsVisibleInPanel)
                    {
                        _itemPanelObjects[taskName].LockGameObjects.SetActive(true);
                    }

                    return;
                }
                else
                {
                    Debug.LogWarning("Not found ItemPanelObject for task '" + taskName + "' in MiniItemPanel!");
                }
            }
        }

        /// <summary>
        /// Mirror of SetTaskLock: under the same conditions it restores the default label color or
        /// hides the lock sprite.
        /// </summary>
        public void SetTaskUnlock(string taskName)
        {
            if (_currentPanelMode == HOMINIPANELMODE.TASKMODE)
            {
                if (_taskPanelObjects.ContainsKey(taskName))
                {
                    _taskPanelObjects[taskName].IsLock = false;
                    if (_taskPanelObjects[taskName].Count > 0 && _isTaskLockIndicatorsVisibleInPanel)
                        _taskPanelObjects[taskName].RootGameObjects.GetComponent<TMPro.TextMeshProUGUI>().color =
                            _defaultColor;
                }
                else
                {
                    Debug.LogWarning("Not found TaskPanelObject for task '" + taskName + "' in MiniTaskPanel!");
                    return;
                }
            }
            else if (_currentPanelMode == HOMINIPANELMODE.ITEMMODE)
            {
                if (_itemPanelObjects.ContainsKey(taskName))
                {
                    _itemPanelObjects[taskName].IsLock = false;
                    if (_itemPanelObjects[taskName].Count > 0 && _isTaskLockIndicatorsVisibleInPanel)
                    {
                        _itemPanelObjects[taskName].LockGameObjects.SetActive(false);
                    }

                    return;
                }
                else
                {
                    Debug.LogWarning("Not found ItemPanelObject for task '" + taskName + "' in MiniItemPanel!");
                }
            }
        }

        /// <summary>
        /// Returns the local centre of slot id in a column of CellsCount equal slots spanning the
        /// height of _labelsRoot, top slot first. Example: height 300 and CellsCount 3 give 100 per
        /// slot and y = 100, 0, -100 for ids 0 to 2; id -1 lands at 200 and id 3 at -200, just
        /// outside the window.
        /// </summary>
        private Vector3 GetCellPositionByID(int id)
        {
            Vector3 result = new Vector3(0, 0, 0);
            float height = _labelsRoot.GetComponent<RectTransform>().rect.height / CellsCount;
            result.y = -(id * height) + (CellsCount - 1) * height / 2;
            return result;
        }

        /// <summary>
        /// Lays out every item cell in dictionary enumeration order, shifted up by _currentOffset,
        /// so only slots 0 to CellsCount-1 show; the other cells sit outside the column at zero
        /// scale. Animated moves and scales take 0.2 seconds.
        /// </summary>
        public void UpdateCells(bool isWithAnimation)
        {
            int index = 0;

            foreach (var element in _itemPanelObjects)
            {
                GameObject cellObject = element.Value.RootGameObjects;

                Vector3 pos = GetCellPositionByID(index - _currentOffset);

                if (isWithAnimation)
                {
                    ProgramAnimationsManager.AnimateLocalPosition(cellObject.transform, cellObject.transform.localPosition,
                        pos, 0.2f);
                }
                else
                {
                    cellObject.transform.localPosition = GetCellPositionByID(index - _currentOffset);
                }

                Vector3 scl;
                if (index - _currentOffset >= 0 && index - _currentOffset < CellsCount)
                {
                    // Visible cells go back to the scale recorded at load time.
                    scl = element.Value.LocalScale;
                }
                else
                {
                    scl = new Vector3(0, 0, 0);
                }

                if (isWithAnimation)
                {
                    ProgramAnimationsManager.AnimateLocalScale(cellObject.transform, cellObject.transform.localScale,
                        scl, 0.2f);
                }
                else
                {
                    cellObject.transform.localScale = scl;
                }

                index++;
            }


            HOManager.UpdateInputs();
        }

        /// <summary>
        /// Removes all content. Task labels are destroyed. Cloned item cells are destroyed;
        /// borrowed ones get their load-time scale back, return under _parentForDetachAfterFind,
        /// lose the added lock sprite and counter, and are deactivated. The indicator flags go back
        /// to true.
        /// </summary>
        public void ClearPanel()
        {
            _taskAndItemRoot.alpha = 0f;
            _bigTextRoot.alpha = 0f;

            foreach (var element in _taskPanelObjects)
            {
                Destroy(element.Value.RootGameObjects);
            }

            foreach (var element in _itemPanelObjects)
            {
                if (_parentForDetachAfterFind != null)
                {
                    element.Value.RootGameObjects.transform.localScale = element.Value.LocalScale;
                    element.Value.RootGameObjects.transform.SetParent(_parentForDetachAfterFind, false);
                    // Fill-mode cells have no counter child, so each lookup is checked for null
                    // before Destroy.
                    Transform lockSprite = element.Value.RootGameObjects.transform.Find(element.Key + "LockSprite");
                    if (lockSprite != null)
                    {
                        Destroy(lockSprite.gameObject);
                    }

                    Transform counter = element.Value.RootGameObjects.transform.Find(element.Key + "Counter");
                    if (counter != null)
                    {
                        Destroy(counter.gameObject);
                    }

                    element.Value.RootGameObjects.SetActive(false);
                }
                else
                {
                    Destroy(element.Value.RootGameObjects);
                }
            }

            // The dictionary is cleared only after the loop, since removing entries during foreach
            // would throw.
            _itemPanelObjects.Clear();
            _parentForDetachAfterFind = null;

            _labelBig.enabled = false;
            _labelBig.text = "";

            _isTaskCountIndicatorsVisibleInPanel = true;
            _isTaskLockIndicatorsVisibleInPanel = true;
        }

        /// <summary>
        /// In item mode, returns only the names of cells inside the visible window, in the same
        /// order UpdateCells uses; in task mode, returns all task names; in TEXTMODE or NULL mode,
        /// returns null.
        /// </summary>
        public List<string> GetAvailableTaskList()
        {
            if (_currentPanelMode == HOMINIPANELMODE.ITEMMODE)
            {
                var result = new List<string>();

                int index = 0;

                foreach (var itemPanelObject in _itemPanelObjects)
                {
                    if (index - _currentOffset >= 0 && index - _currentOffset < CellsCount)
                    {
                        result.Add(itemPanelObject.Key);
                    }

                    index++;
                }

                return result;
            }
            else if (_currentPanelMode == HOMINIPANELMODE.TASKMODE)
            {
                List<string> result = new List<string>();

                foreach (var itemPanelObject in _taskPanelObjects)
                {
                    result.Add(itemPanelObject.Key);
                }

                return result;
            }

            return null;
        }

        /// <summary>
        /// Returns the world position of the task's label or cell; unknown names and the other
        /// modes fall back to the big text root's position. A cell outside the window reports its
        /// position outside the column.
        /// </summary>
        public UnityEngine.Vector3 GetTaskPositionInPanel(string taskName)
        {
            if (_currentPanelMode == HOMINIPANELMODE.TASKMODE)
            {
                if (_taskPanelObjects.ContainsKey(taskName))
                {
                    return _taskPanelObjects[taskName].RootGameObjects.transform.position;
                }
            }
            else if (_currentPanelMode == HOMINIPANELMODE.ITEMMODE)
            {
                if (_itemPanelObjects.ContainsKey(taskName))
                {
                    return _itemPanelObjects[taskName].RootGameObjects.transform.position;
                }
            }

            return _bigTextRoot.transform.position;
        }

        /// <summary>
        /// The started coroutine is stored so a later Show or Hide can stop it.
        /// </summary>
        private void AnimatePanelAlpha(CanvasGroup canvasGroup, float fromValue, float toValue, float time,
            System.Action functionEnd)
        {
            _currentCoroutine = StartCoroutine(AnimatePanelAlphaCoroutine(canvasGroup, fromValue, toValue, time,
                functionEnd));
        }

        /// <summary>
        /// Moves alpha linearly at (to - from) / time per second; 0 to 1 over 0.3 seconds is about
        /// 3.33 per second. The per-frame steps do not land exactly on the target, so alpha is set
        /// to toValue at the end.
        /// </summary>
        private IEnumerator AnimatePanelAlphaCoroutine(CanvasGroup canvasGroup, float fromValue, float toValue,
            float time, System.Action functionEnd)
        {
            canvasGroup.alpha = fromValue;

            float changeSpeed = (toValue - fromValue) / time;

            while (time > 0)
            {
                // If the canvas group was destroyed mid-fade, the coroutine stops without calling
                // functionEnd.
                if (canvasGroup == null)
                    yield break;
                canvasGroup.alpha += changeSpeed * Time.deltaTime;
                time -= Time.deltaTime;
                yield return null;
            }

            if (canvasGroup != null)
            {
                canvasGroup.alpha = toValue;
                // The end callback runs only after a completed fade on a group that still exists.
                functionEnd?.Invoke();
            }
        }
    }
}
