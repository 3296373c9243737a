/*
 * Drives the lens overlay. A saved flag restores an already received lens at startup. Events from
 * lens activators either turn the cursor to a new magic value or open an interactive inside the
 * enlarged lens, and the panel and lens animate back once that interactive completes. Start runs
 * Initialize before Load because Load reads the icon position, width and canvas groups that
 * Initialize captures, and OnDestroy calls Unload to drop the static event subscriptions.
 * Per-activator save keys make each first-time sequence play once, and each animation holds a
 * LockController lock on this object until its tween completes.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using GameSystems;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class LensController : MonoBehaviour, IGameSystem, IPointerDownHandler
{
    private const string TABLE_NAME = "bbt_features";

    private const string LOW_MAGIC_BBT = "low_magic_bbt";

    private const string INACTIVE_BBT = "inactive_bbt";

    private const string LOCKER_BBT = "locker_bbt";

    private const string MAGIC_VALUE_KEY = "lens_magic_value";

    private const string LENS_TUTORIAL_NAME = "LensTutorial";

    [SerializeField] private PointerEventsHandler _locker;
    [SerializeField] private List<MaskClickHandler> _masks;
    [SerializeField] private Image _icon;
    [SerializeField] private Image _lens;
    [SerializeField] private Image _task;
    [SerializeField] private Transform _lensRoot;
    [SerializeField] private RectTransform _panelRoot;
    [SerializeField] private Transform _cursorRoot;
    [SerializeField] private Transform _iconBack;
    [SerializeField] private Transform _iconRoot;
    [SerializeField] private AudioClip _clickSound;

    /// <summary>
    /// True from the start of an unseen interactive until the player presses the lens, and that
    /// press opens the interactive.
    /// </summary>
    private bool _isActive;
    /// <summary>
    /// Stored value that also serves as the cursor's z rotation in degrees.
    /// </summary>
    private int _magicValue;
    private InteractiveLens _interactive;
    /// <summary>
    /// Prefab instance drawn behind the lens during a magic change, and destroyed once the lens has
    /// hidden again.
    /// </summary>
    private GameObject _back;
    private float _width;
    private float _startXposition;
    private CanvasGroup _alpha;
    private CanvasGroup _cursorAlpha;
    private PointerEnterHandler _enterHandler;

    public bool IsInitialized { get; private set; }

    public bool IsLoaded { get; private set; }


    private void Start()
    {
        Initialize();
        Load();
    }

    public void Initialize()
    {
        _alpha = GetComponent<CanvasGroup>();
        _cursorAlpha = _cursorRoot.GetComponent<CanvasGroup>();
        _enterHandler = GetComponent<PointerEnterHandler>();
        // The icon back's slid-out x is this width added to the starting x, so a start of -150 and
        // a width of 300 give 150.
        _width = _iconBack.GetComponent<RectTransform>().rect.width;
        _startXposition = _iconBack.transform.localPosition.x;
        IsInitialized = true;
    }


    public void Load()
    {
        // A lens already received skips the slide-in and appears at once, with the icon back at
        // its final x, both groups visible and clickable, and the cursor at the saved rotation.
        if(SaverAdapter.HasKey("LensReceived"))
        {
            var position = _iconBack.localPosition;
            position.x = _startXposition + _width;
            _iconBack.localPosition = position;
            _alpha.alpha = 1;
            _alpha.blocksRaycasts = true;
            _cursorAlpha.alpha = 1;
            _cursorAlpha.blocksRaycasts = true;
            // Without a saved magic value the cursor keeps its scene rotation and _magicValue
            // stays 0, so pressing the lens shows the low-magic message.
            if (SaverAdapter.HasKey(MAGIC_VALUE_KEY))
            {
                _magicValue = SaverAdapter.GetInt(MAGIC_VALUE_KEY);
                _cursorRoot.rotation = Quaternion.Euler(0f, 0f, _magicValue);
            }
        }
        
        // Subscriptions are made even before the lens is received, so Open can still reveal it
        // later, and Unload removes the same five.
        _locker.OnMouseClick += OnLockerClick;
        LensActivator.MagicValueChange += OnMagicValueChange;
        LensActivator.InteractiveStart += OnInteractiveStart;
        InteractiveLens.ChangeTask += OnChangeTask;
        InterfaceButtonOptions.LensOpen += Open;

        IsLoaded = true;
    }

    public void Unload()
    {
        _locker.OnMouseClick -= OnLockerClick;
        LensActivator.MagicValueChange -= OnMagicValueChange;
        LensActivator.InteractiveStart -= OnInteractiveStart;
        InteractiveLens.ChangeTask -= OnChangeTask;
        InterfaceButtonOptions.LensOpen -= Open;

        IsLoaded = false;
    }

    private List<GameObject> _pointsTo = new List<GameObject>();
    /// <summary>
    /// Pairs each mask by index with a target, which are the lens object, then the settings button,
    /// then the hint button.
    /// </summary>
    private void InitMasks()
    {
        _pointsTo.Add(this.gameObject);
        _pointsTo.Add(InterfaceController.Instance.GetButton("SettingsButton"));
        _pointsTo.Add(InterfaceController.Instance.GetButton("hint"));
        
        for (int i = 0; i < _masks.Count; i++)
        {
            _masks[i].Init(_pointsTo[i]);
        }

    }
    private void OnDestroy()
    {
        Unload();
    }

    /// <summary>
    /// A press opens the armed interactive, and otherwise it shows a message chosen by the magic
    /// value.
    /// </summary>
    public virtual void OnPointerDown(PointerEventData eventData)
    {
        if (_isActive)
            InteractiveHandler();
        else
            InactiveLensHandler();
    }

    /// <summary>
    /// Runs only for an activator with no save key. The prefab goes under the lens root as its
    /// first sibling so it draws behind the other children. Then the lens grows, the prefab's
    /// ActionList steps run (none without an ActionList), the cursor turns and the lens shrinks.
    /// The prefab is destroyed and the value and key are stored only at the end, so leaving midway
    /// replays the whole sequence.
    /// </summary>
    private void OnMagicValueChange (GameObject activator, int magicValue, GameObject prefab)
    {
        var key = GetSaveKey(activator);
        if (!SaverAdapter.HasKey(key))
        {
            _back = Instantiate(prefab, new Vector3(0f, 0f, 0f), Quaternion.identity);
            _back.transform.SetParent(_lensRoot, false);
            _back.transform.localPosition = new Vector3(0f, 0f, 0f);
            _back.transform.SetAsFirstSibling();
            ShowLens(() =>
                {
                    var actionList = _back.GetComponent<ActionList>();
                    Executor.Execute(actionList != null ? actionList.ActionSteps : new List<ActionStep>(), null, () =>
                        {
                            ChangeMagicValue(magicValue, () =>
                                {
                                    HideLens(() =>
                                        {
                                            Destroy(_back);
                                            _back = null;
                                            SetMagicValue(magicValue);
                                            SaverAdapter.SetBool(key, true);
                                            SaverAdapter.Save();
                                        }
                                    );
                                }
                            );
                        }
                    );
                }
            );
        }
    }

    /// <summary>
    /// Sets the cursor rotation at once, unlike the tween in ChangeMagicValue, and persists the
    /// value, so 90 leaves the cursor at 90 degrees.
    /// </summary>
    private void SetMagicValue (int magicValue)
    {
        _magicValue = magicValue;
        _cursorRoot.rotation = Quaternion.Euler(0f, 0f, _magicValue);
        SaverAdapter.SetInt(MAGIC_VALUE_KEY, _magicValue);
        SaverAdapter.Save();
    }

    /// <summary>
    /// Every start disables the enter handler. An activator with no key arms the lens: masks,
    /// locker and a scene hint pointing at the lens appear, and the player must press it. A keyed
    /// activator whose interactive isn't won opens straight away, and a keyed, won one changes
    /// nothing more.
    /// </summary>
    private void OnInteractiveStart (GameObject activator, InteractiveLens currentInteractive)
    {
        _enterHandler.enabled = false;
        var key = GetSaveKey(activator);
        if (!SaverAdapter.HasKey(key))
        {
            _interactive = currentInteractive;
            _isActive = true;
            InitMasks();
            _locker.gameObject.SetActive(true);
            HintSystem.HintController.Instance.SetCustomHint(currentInteractive.gameObject.scene.name, Hint);
        }
        else if (SaverAdapter.HasKey(key) && !currentInteractive.IsInteractiveWon())
        {
            _interactive = currentInteractive;
            HintSystem.HintController.Instance.SetCustomHint("");
            ShowLens(() => {
                ShowPanel(() =>
                {
                    // Completion is only listened for once both the lens and the panel are in
                    // place.
                    _interactive.OnComplete += OnInteractiveWon;
                    _interactive.SwitchActive(true);
                    InterfaceController.Instance.ShowTutorialRequest(LENS_TUTORIAL_NAME);
                    _locker.gameObject.SetActive(false);
                    _isActive = false;
                });
            });

        }
    }

    /// <summary>
    /// Crossfades the task image by fading out for 0.3 s, swapping the sprite at its native size,
    /// then fading in for 0.3 s. A request from any other interactive is only logged.
    /// </summary>
    private void OnChangeTask (InteractiveLens interactive, Sprite task)
    {
        if (_interactive == interactive)
        {
            _task.DOFade(0, 0.3f).OnComplete(() =>
                {
                    _task.sprite = task;
                    _task.SetNativeSize();
                    _task.DOFade(1, 0.3f);
                }
            );
        }
        else
            Debug.LogWarning("LensController: not active interactiveLens trying to change task.");
    }

    private void OnLockerClick (PointerEventsHandler locker)
    {
        InterfaceController.Instance.ShowBbtRequest(LOCKER_BBT, TABLE_NAME);
    }

    /// <summary>
    /// Shows the inactive message when the magic value is above zero, and the low-magic message at
    /// zero or below.
    /// </summary>
    private void InactiveLensHandler()
    {
        InterfaceController.Instance.ShowBbtRequest(_magicValue > 0 ? INACTIVE_BBT : LOW_MAGIC_BBT, TABLE_NAME);
    }

    /// <summary>
    /// Performs the same opening as a keyed start, then writes a save key. That key is built from
    /// the interactive's own object, while OnInteractiveStart checks the key built from the
    /// activator.
    /// </summary>
    private void InteractiveHandler()
    {
        if (_interactive != null)
        {
            HintSystem.HintController.Instance.SetCustomHint("");
            AudioSystem.Instance.PlayEffectSound(_clickSound);
            _enterHandler.enabled = false;
            ShowLens(() => {
                ShowPanel(() =>
                {
                    _interactive.SwitchActive(true);
                    InterfaceController.Instance.ShowTutorialRequest(LENS_TUTORIAL_NAME);
                    _locker.gameObject.SetActive(false);
                    _interactive.OnComplete += OnInteractiveWon;
                    _isActive = false;
                    SaverAdapter.SetBool(GetSaveKey(_interactive.gameObject), true);
                    SaverAdapter.Save();
                });
            });
        }
        else
            Debug.LogWarning("Lens: interactive == null.");
    }

    /// <summary>
    /// Unsubscribes first so a repeated completion doesn't run this again. It then runs
    /// StepsBeforeHideLens if there are any and lowers the panel. After that it re-enables the
    /// enter handler, starts hiding the lens without waiting for it, deactivates the interactive
    /// and drops it.
    /// </summary>
    private void OnInteractiveWon ()
    {
        _interactive.OnComplete -= OnInteractiveWon;
        if (_interactive.StepsBeforeHideLens.Count > 0)
        {
            Executor.Execute(_interactive.StepsBeforeHideLens, this.gameObject, () =>
                {
                    HidePanel(() =>
                        {
                            _enterHandler.enabled = true;
                            HideLens();
                            _interactive.SwitchActive(false);
                            _interactive = null;
                        }
                    );
                }
            );
        }
        else
        {
            HidePanel(() =>
                {
                    _enterHandler.enabled = true;
                    HideLens();
                    _interactive.SwitchActive(false);
                    _interactive = null;
                }
            );
        }
    }

    /// <summary>
    /// Hint target list holding only the lens object.
    /// </summary>
    private List<GameObject> Hint ()
    {
        var hint = new List<GameObject>();
        hint.Add(this.gameObject);
        return hint;
    }

    /// <summary>
    /// Joins the scene name and object name with an underscore, so scene Hall and object Lamp give
    /// Hall_Lamp, and two same-named activators in one scene get the same key.
    /// </summary>
    private string GetSaveKey(GameObject activator)
    {
        return $"{activator.scene.name}_{activator.name}";
    }

    /// <summary>
    /// Starts the lens at the icon, swaps icon for lens over 0.2 s, grows it to full scale over
    /// 1.35 s and moves it to the world origin in 1 s with snapping. The lock is released and
    /// onComplete runs when the move ends, before the scaling finishes.
    /// </summary>
    private void ShowLens(System.Action onComplete = null)
    {
        LockController.Instance.Lock(this);
        _lensRoot.transform.position = _icon.transform.position;
        _icon.DOFade(0f, 0.2f);
        _lens.DOFade(1f, 0.2f);
        _lensRoot.DOScale(1f, 1.35f);
        _lensRoot.DOMove(Vector3.zero, 1f, true).OnComplete(
            () =>
            {
                LockController.Instance.UnLock(this);
                onComplete?.Invoke();
            }
        );
    }

    /// <summary>
    /// Shrinks to 0.085 scale over 1.3 s and fades back to the icon after that, while moving to the
    /// icon in 1 s. onComplete therefore runs about 0.3 s before the fade begins.
    /// </summary>
    private void HideLens(System.Action onComplete = null)
    {
        LockController.Instance.Lock(this);
        _lensRoot.DOScale(0.085f, 1.3f).OnComplete(
            () =>
            {
                _icon.DOFade(1f, 0.2f);
                _lens.DOFade(0f, 0.2f);
            }
        );
        _lensRoot.DOMove(_icon.transform.position, 1f, true).OnComplete(
            () =>
            {
                // Re-reads the icon position, since DOMove aimed at the position taken when the
                // tween was created.
                _lensRoot.transform.position = _icon.transform.position;
                LockController.Instance.UnLock(this);
                onComplete?.Invoke();
            }
        );
    }

    /// <summary>
    /// Tweens the cursor to the magic value as z degrees over 1 s, but only SetMagicValue stores
    /// the value.
    /// </summary>
    private void ChangeMagicValue(int magicValue, System.Action onComplete = null)
    {
        LockController.Instance.Lock(this);
        _cursorRoot.DORotate(new Vector3(0f, 0f, magicValue) , 1f).OnComplete(() => 
            {
                LockController.Instance.UnLock(this);
                onComplete?.Invoke();
            }
        );
    }

    /// <summary>
    /// Slides the panel's anchored y up to 106 in 0.35 s, while HidePanel moves it down to -110 and
    /// fades the task image.
    /// </summary>
    private void ShowPanel(System.Action onComplete = null)
    {
        LockController.Instance.Lock(this);
        _panelRoot.DOAnchorPosY(106f, 0.35f, true).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                onComplete?.Invoke();
            }
        );
    }

    private void HidePanel(System.Action onComplete = null)
    {
        LockController.Instance.Lock(this);
        _task.DOFade(0f, 0.3f);
        _panelRoot.DOAnchorPosY(-110f, 0.35f, true).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                onComplete?.Invoke();
            }
        );
    }

    /// <summary>
    /// Marks the lens as received, which Load reads on later starts. It flies the icon from the
    /// given root to its local origin in 1 s and fades both groups in over 0.3 s, enabling raycasts
    /// only after each fade. ShowRoutine releases the lock taken here.
    /// </summary>
    public void Open(Transform root)
    {
        SaverAdapter.SetBool("LensReceived", true);
        SaverAdapter.Save();
        LockController.Instance.Lock(this);
        _iconRoot.position = root.position;
        _iconRoot.DOLocalMove(Vector3.zero, 1, true);
        _alpha.DOFade(1, 0.3f).OnComplete(
            () =>
            {
                _alpha.blocksRaycasts = true;
            }
        );
        _cursorAlpha.DOFade(1, 0.3f).OnComplete(
            () =>
            {
                _cursorAlpha.blocksRaycasts = true;
            }
        );
        StartCoroutine(ShowRoutine());
    }

    /// <summary>
    /// Slides the icon back right at 600 local units per second until it reaches the start x plus
    /// the width, then snaps it there, so a 300-unit gap takes about 0.5 s. If the icon back is
    /// already at or past that x, the loop is skipped.
    /// </summary>
    private IEnumerator ShowRoutine()
    {

        Vector3 offset = new Vector3(600f, 0, 0);
        var currentPosition = _iconBack.localPosition;
        while (_iconBack.localPosition.x < _startXposition + _width)
        {
            currentPosition = _iconBack.localPosition;
            _iconBack.localPosition = currentPosition + offset * Time.deltaTime;

            yield return null;
        }

        currentPosition.x = _startXposition + _width;
        _iconBack.localPosition = currentPosition;
        LockController.Instance.UnLock(this);
    }
}
