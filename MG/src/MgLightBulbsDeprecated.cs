/*
 * Runs a light-bulb puzzle in which a disk turns in fixed angle steps, each turn toggles the bulb
 * the arrow lands on, and the game is won once every bulb is on. State lives in a controller
 * object holding the arrow index and one 0/1 value per bulb. In story mode that object is restored
 * from SaverAdapter under the game's name and written back there after each change. OnEnable
 * either loads saved state or builds defaults, and LoadGame then paints bulbs and disk instantly.
 * Arrow clicks, skip and reset animate with DOTween, lock LockController for the animation and
 * unlock it in the completion callback.
 */
using DG.Tweening;
using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.UI;

[Obsolete]
public class MgLightBulbsDeprecated : MgManager
{
    /// <summary>
    /// Holds the arrow index and per-bulb values; a saved copy replaces this instance wholesale
    /// when deserialized.
    /// </summary>
    private MgLightBulbsStateController _stateController;

    [SerializeField] private Transform _disk;

    /// <summary>
    /// Degrees of disk rotation per bulb position.
    /// </summary>
    [SerializeField] private float _angleStep;
    /// <summary>
    /// When true, the disk angle and the arrow index move in opposite directions, both in LoadGame
    /// and in OnArrowClick.
    /// </summary>
    [SerializeField] private bool _doObjectsRotateWithDisk;

    [SerializeField] private System.Collections.Generic.List<Image> _bulbs;
    /// <summary>
    /// Indexed in parallel with _bulbs, 0 for off and 1 for on; SetDefaultState reads one entry per
    /// bulb, so it needs at least as many entries as _bulbs.
    /// </summary>
    [SerializeField] private System.Collections.Generic.List<int> _bulbsDefaultValues;

    [SerializeField] private AudioClip _lampTurnsOnAudio;
    [SerializeField] private AudioClip _onArrowClickAudio;

    private void OnEnable()
    {
        StartGame(false);
        _stateController = new MgLightBulbsStateController();
        // Saved state is used only in story mode; otherwise defaults are built and saved, and
        // SaveState itself writes only in story mode.
        if (PlayerInfo.Instance.IsStoryMode && SaverAdapter.HasKey(_mgName))
        {
            _stateController = JsonConvert.DeserializeObject<MgLightBulbsStateController>(SaverAdapter.GetString(_mgName));
        }
        else
        {
            AudioSystem.Instance.PlayEffectSound(CommonSounds.start_mmg);
            SetDefaultState();
            SaveState();
        }
        LoadGame();
        // Lets a restored all-on state end the game immediately.
        CheckWin();
    }

    protected override void SetDefaultState()
    {
        _stateController.BulbArrowPointsTo = 0;
        _stateController.BulbsState = new int[_bulbs.Count];
        for (int i = 0; i < _stateController.BulbsState.Length; i++)
        {
            _stateController.BulbsState[i] = _bulbsDefaultValues[i];
        }

    }

    protected override void LoadGame()
    {
        for (int i = 0; i < _bulbs.Count; i++)
        {
            // The 0/1 value is used directly as alpha, so off bulbs are fully transparent and on
            // bulbs opaque.
            _bulbs[i].color = new Color(1, 1, 1, _stateController.BulbsState[i]);
        }

        // Example: _angleStep 30, arrow index 2, objects rotating with disk gives z = 30 * 2 * -1
        // = -60.
        int disk_rotation_dirrection = _doObjectsRotateWithDisk ? -1 : 1;

        _disk.eulerAngles = new Vector3(0, 0, _angleStep * _stateController.BulbArrowPointsTo * disk_rotation_dirrection);
    }

    protected override void SaveState()
    {
        if (PlayerInfo.Instance.IsStoryMode)
        {
            SaverAdapter.SetString(_mgName, JsonConvert.SerializeObject(_stateController));
            SaverAdapter.Save();
        }
    }

    public override void SkipMg()
    {
        LockController.Instance.Lock(this);

        // Arrow index 0 matches the disk angle of 0 that the tween below rotates to.
        _stateController.BulbArrowPointsTo = 0;
        for (int i = 0; i < _stateController.BulbsState.Length; i++)
        {
            _stateController.BulbsState[i] = 1;
        }

        SaveState();
        SwitchBulbs();

        // The win check runs only after the 0.65 s rotation, once the lock is released.
        _disk.DORotate(new Vector3(0, 0, 0), 0.65f).OnComplete(() =>
        {
            LockController.Instance.UnLock(this);
            CheckWin();
        });
    }

    public override void ResetMg()
    {
        LockController.Instance.Lock(this);

        SetDefaultState();
        SaveState();
        SwitchBulbs();

        // Unlike SkipMg, reset does not run the win check.
        _disk.DORotate(new Vector3(0, 0, 0), 0.65f).OnComplete(() =>
        {
            LockController.Instance.UnLock(this);
        });
    }

    private void SwitchBulbs()
    {
        for (int i = 0; i < _stateController.BulbsState.Length; i++)
        {
            _bulbs[i].DOFade(_stateController.BulbsState[i], 0.5f);
        }
    }

    protected override void CheckWin()
    {
        // Winning means no bulb value equals 0; with no bulbs IndexOf returns -1, so this also
        // counts as a win.
        if (Array.IndexOf(_stateController.BulbsState, 0) == -1)
        {
            Win();
        }
    }

    protected override void Win()
    {
        EndGame();
    }

    #region Arrow click

    /// <summary>
    /// bulbsToSkip is a signed step count; its sign picks the turning direction.
    /// </summary>
    public void OnArrowClick(int bulbsToSkip)
    {
        LockController.Instance.Lock(this);

        AudioSystem.Instance.PlayEffectSound(_onArrowClickAudio);

        // The target angle is built from the disk's current transform angle, not from the stored
        // arrow index.
        float angle = _disk.eulerAngles.z + _angleStep * bulbsToSkip;

        _disk.DORotate(new Vector3(0, 0, angle), 0.65f).OnComplete(() =>
        {
            if (!_doObjectsRotateWithDisk)
            {
                _stateController.BulbArrowPointsTo += bulbsToSkip;
            }
            else
            {
                _stateController.BulbArrowPointsTo -= bulbsToSkip;
            }

            // The bulb count is added or subtracted once; example: 5 bulbs, index 3, step 4 gives
            // 7, then 2.
            if (_stateController.BulbArrowPointsTo >= _bulbs.Count)
            {
                _stateController.BulbArrowPointsTo -= _bulbs.Count;
            }
            else if (_stateController.BulbArrowPointsTo < 0)
            {
                _stateController.BulbArrowPointsTo = _bulbs.Count + _stateController.BulbArrowPointsTo;
            }

            // Toggles the bulb: 1 becomes 0, any other value becomes 1.
            int lampsRotateTo = 0;
            if (_stateController.BulbsState[_stateController.BulbArrowPointsTo] == 1)
                lampsRotateTo = 0;
            else
                lampsRotateTo = 1;
            _stateController.BulbsState[_stateController.BulbArrowPointsTo] = lampsRotateTo;
            SaveState();

            if (lampsRotateTo == 1)
                AudioSystem.Instance.PlayEffectSound(_lampTurnsOnAudio);

            // The lock stays held through both the rotation and this fade, and the win check runs
            // only after the fade.
            _bulbs[_stateController.BulbArrowPointsTo].DOFade(lampsRotateTo, 0.5f).OnComplete(() =>
            {
                LockController.Instance.UnLock(this);
                CheckWin();
            });

        });
    }

    #endregion
}
