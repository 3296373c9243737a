/*
 * Runs a stone-dodging minigame that is won after four dodged stones. The dodge count drives a
 * fill bar in quarter steps, and in story mode it is saved as JSON under the minigame's name.
 * Start restores or resets that count, shows an initial request, then waits for the interface
 * queue to empty and for a press before the stone spawner begins. The spawner reports each dodge
 * through StoneDodged, which swings the camera, updates the bar and saves. At four, CheckWin hides
 * the aim targets and ends the game after a delay.
 */
using System.Collections;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Serialized state: the dodge count, copied from _stonesDodged after each change.
/// </summary>
public class MgDodgingStonesController
{
    public int stonesDodged;
}
public class MgDodgingStonesManager : MgManager
{
    [SerializeField] private Image _fillScale;
    [SerializeField] private GameObject _dodgeAim;
    [SerializeField] private AimManager _aimManager;
    [SerializeField] private string _initialBbt;
    [SerializeField] private Button _shootButton;
    [SerializeField] private StoneSpawner _stoneSpawner;
    private AimTarget _setAim;
    private MgDodgingStonesController _stateController;
    private int _stonesDodged;
    public int StonesDodged
    {
        get
        {
            return _stonesDodged;
        }
        set
        {
            _stonesDodged = value;
        }
    }
    private Transform _cameraTransform;
    private void Awake()
    {
        // Cached once here; Dodge tweens this transform.
        _cameraTransform = CameraController.Instance.Camera.transform;
    }

    private void Start()
    {
        StartGame(true);

        _stateController = new MgDodgingStonesController();

        // Outside story mode, or with no saved key, the state starts at zero and is saved, though
        // SaverAdapter is not written outside story mode.
        if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_mgName))
            _stateController = JsonConvert.DeserializeObject<MgDodgingStonesController>(SaverAdapter.GetString(_mgName));
        else
        {
            AudioSystem.Instance.PlayEffectSound(CommonSounds.start_mmg);
            SetDefaultState();
            SaveState();
        }
        
        LoadGame();
        // A restored count of four or more goes straight to the win path.
        CheckWin();
        InitialClick();
    }

    private void InitialClick()
    {
        InterfaceController.Instance.ShowBbtRequest(_initialBbt);
        StartCoroutine(ClickWaitCoroutine());
    }

    private IEnumerator ClickWaitCoroutine()
    {
        // Waits for queued interface requests, such as the one just shown, to drain, then for a
        // press on a later frame.
        while (InterfaceController.Instance.GetQueueSize() > 0)
        {
            yield return null;
        }
        
        while (!Pointer.current.press.wasPressedThisFrame)
        {
            yield return null;
        }

        _stoneSpawner.SetStoneSpawner();
    }

    protected override void SaveState()
    {
        if (!PlayerInfo.Instance.IsStoryMode) return;
        
        SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_stateController));
        SaverAdapter.Save();
    }

    protected override void SetDefaultState()
    {
        _stateController.stonesDodged = 0;
    }

    protected override void LoadGame()
    {
        _stonesDodged = _stateController.stonesDodged;
        
        // Each dodge fills a quarter of the bar: 2 dodged gives 0.5, and 4 gives 1.
        SetFillScale(_stonesDodged* 0.25f);
    }

    public override void SkipMg()
    {
        // Skipping jumps the count to the win threshold and runs the win path; SaveState is not
        // called here.
        _stonesDodged = 4;
        _stateController.stonesDodged = _stonesDodged;
        CheckWin();
    }

    public override void ResetMg()
    {
        _stonesDodged = 0;
        _stateController.stonesDodged = _stonesDodged;
        // The count and bar return to zero, but the state is not saved here.
        SetFillScale(_stonesDodged* 0.25f);
    }

    protected override void CheckWin()
    {
        if (_stonesDodged < 4)
        {
            return;
        }

        _aimManager.HideTargets();
        SetFillScale(1);
        _dodgeAim.SetActive(false);
        
        // EndGame runs 1.5 seconds later, after the one-second bar fill has finished.
        Invoke(nameof(Win), 1.5f);
    }
    
    protected override void Win()
    {
        EndGame();
    }

    public void StoneDodged(bool rightDodge)
    {
        // Dodges reported after the fourth are ignored, so this path never pushes the count above
        // four.
        if (_stonesDodged >= 4)
        {
            return;
        }

        _stonesDodged++;
        
        Dodge(rightDodge);

        // Below four the bar moves to the new quarter; at four CheckWin fills it to 1 instead.
        if (_stonesDodged < 4)
        {
            SetFillScale(_stonesDodged* 0.25f);
        }
        else
        {
            CheckWin();
        }

        _stateController.stonesDodged = _stonesDodged;
        SaveState();
    }

    private void Dodge(bool rightDodge)
    {
        // The start position is taken before the tween so the camera can return to it.
        var initialPosition = _cameraTransform.transform.position;
        // A left dodge (false) shifts the camera 100 units right, and a right dodge shifts it 100
        // units left. The move takes one second, then the camera returns over half a second.
        var newPosition = !rightDodge ? _cameraTransform.position + Vector3.right * 100f : _cameraTransform.position - Vector3.right * 100f;
        
        _cameraTransform.DOMove(newPosition, 1f).SetEase(Ease.OutSine).OnComplete(() =>
        {
            _cameraTransform.DOMove(initialPosition, 0.5f).SetEase(Ease.InOutSine);
        });
    }
    
    private void SetFillScale(float amount)
    {
        _fillScale.DOFillAmount(amount, 1f);
    }
    
}
