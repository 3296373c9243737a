/*
 * Base for mini-games: subclasses supply saving, loading, win checks and skip or reset, while this
 * class drives the shared lifecycle. StartGame shows the mini-game panel and, in story mode,
 * starts achievement tracking and can block map locations; outside story mode it times the replay.
 * EndGame then either shows the replay time and leaves to the BonusRoom scene, or, once per win
 * event, unlocks the replay, saves, checks achievements, unblocks locations and fires the win
 * event. The cached parent zone is shared by the preclose subscription and the hint queries.
 */
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public abstract class MgManager : MonoBehaviour, IHintable, IDebuggable
{
    [SerializeField] protected string _mgName;
    [SerializeField] protected string _mgInfo;
    [SerializeField] protected GameObject _winAction;

    public string MgName
    {
        get { return _mgName; }
        set { _mgName = value; }
    }


    public string MgInfo
    {
        get { return _mgInfo; }
        set { _mgInfo = value; }
    }


    public GameObject WinAction
    {
        get { return _winAction; }
        set { _winAction = value; }
    }

    /// <summary>
    /// Set once the zone lookup and preclose subscription have run, so repeated StartGame calls add
    /// the listener only once.
    /// </summary>
    protected bool _isParentZoneChecked = false;
    /// <summary>
    /// Stays 0 for the first 60 seconds of a separate-scene mini-game and becomes 61 after, so a
    /// win within a minute reports 0 to the time achievement and a later one reports 61.
    /// </summary>
    protected float _timer = 0f;
    /// <summary>
    /// True when the current scene name starts with "mg_" in any letter case, meaning the mini-game
    /// has its own scene.
    /// </summary>
    protected bool _isBigMg = false;
    protected bool _areMapLocationsBlocked = false;
    /// <summary>
    /// Holds OneMinuteTimer in story mode or TrackMgReplayTime otherwise; StartGame starts at most
    /// one of them.
    /// </summary>
    protected Coroutine _runningTimerCoroutine = null;
    /// <summary>
    /// Seconds spent in a replay, summed frame by frame and truncated to whole seconds when shown
    /// or saved.
    /// </summary>
    protected float _mgReplayTime = 0;
    protected ZoneControllerBase _parentZone;
    protected string _parentZoneName;
    protected bool _isHintableInited = false;
    protected string _hintableName = null;

    protected abstract void SaveState();
    protected abstract void SetDefaultState();
    protected abstract void LoadGame();
    public abstract void SkipMg();
    public abstract void ResetMg();
    protected abstract void CheckWin();
    protected abstract void Win();

    /// <summary>
    /// Runs through the parent zone's OnPreClose event and switches the interface back to the
    /// inventory panel.
    /// </summary>
    protected virtual void OnPreclose()
    {
        Log.Info(Log.LogType.Developer, $"MiniGame {_mgName} was preclosed", this);
        InterfaceController.Instance.ShowPanelRequest("inventoryPanel", null);
    }


    /// <summary>
    /// The mini-game's own state is stored under its name, so deleting that key returns it to an
    /// unsaved state.
    /// </summary>
    public void ClearMgSave()
    {
        if (SaverAdapter.HasKey(_mgName))
        {
            SaverAdapter.DeleteKey(_mgName);
        }
    }


    /// <summary>
    /// Counts as won once PlayerInfo has recorded the win-action event as done.
    /// </summary>
    public bool IsMgWon()
    {
        return PlayerInfo.Instance.IsEventDone(_winAction);
    }


    protected void CheckAndSubscribeZoneOnPreclose()
    {
        if (_isParentZoneChecked)
        {
            return;
        }
        // If IsHintable already ran, the zone it found is reused; the true argument lets the
        // search include inactive parents.
        if (!_isHintableInited)
        {
            _parentZone = GetComponentInParent<ZoneControllerBase>(true);
        }
        if (_parentZone != null)
        {
            _parentZone.OnPreClose.AddListener(OnPreclose);
        }
        _isParentZoneChecked = true;
    }


    /// <summary>
    /// Logs and subscribes to preclose first, then decides the mini-game kind; in story mode it
    /// stops here when the win event is already done or the panel should not show, and otherwise
    /// wires the panel's skip and reset buttons to the subclass methods.
    /// </summary>
    protected void StartGame(bool toBlockMapLocations = false)
    {
        Log.Info(Log.LogType.Developer, $"MiniGame {_mgName} started. Is locations locked: {toBlockMapLocations}", this);
        CheckAndSubscribeZoneOnPreclose();
        // Must be set before CheckIfPanelShouldBeShown, which branches on it.
        _isBigMg = SceneTransition.Instance.CurrentSceneName.ToLower().StartsWith("mg_");

        // Outside story mode the panel is always shown.
        if (PlayerInfo.Instance.IsStoryMode && !CheckIfPanelShouldBeShown())
        {
            return;
        }

        InterfaceController.Instance.Panels.Mg.SetSkipReset(SkipMg, ResetMg);
        InterfaceController.Instance.Panels.Mg.SetMgInfo(_mgInfo);
        InterfaceController.Instance.ShowPanelRequest("mgPanel", null);

        if (PlayerInfo.Instance.IsStoryMode)
        {
            StartTrackingMgAchievements();
            if (toBlockMapLocations)
            {
                StaticInstance<Map.MapManager>.Instance.BlockAllLocations();
                _areMapLocationsBlocked = true;
            }
        }
        else
        {
            // The replay time runs from here until ShowMgReplayTimersMessage or LeaveMgReplay
            // stops it.
            _runningTimerCoroutine = StartCoroutine(TrackMgReplayTime());
        }
    }


    /// <summary>
    /// Loops until stopped, adding each frame's deltaTime, so 60 frames of about 0.0167 seconds add
    /// up to one second.
    /// </summary>
    protected IEnumerator TrackMgReplayTime()
    {
        _mgReplayTime = 0;
        while (true)
        {
            _mgReplayTime += Time.deltaTime;
            yield return null;
        }
    }


    /// <summary>
    /// A separate-scene mini-game only needs its win event undone; an embedded one also needs its
    /// object active and the current location not loading.
    /// </summary>
    protected bool CheckIfPanelShouldBeShown()
    {
        string currentWinActionSaveDestination = PlayerInfo.Instance.GetEventObjectSaveDestination(_winAction);
        if (_isBigMg)
        {
            return !PlayerInfo.Instance.IsEventDone(currentWinActionSaveDestination, _winAction.name);
        }
        return gameObject.activeSelf && !PlayerInfo.Instance.IsEventDone(currentWinActionSaveDestination, _winAction.name) && !LocationController.Current.IsLoading;
    }


    protected void EndGame()
    {
        // The replay path shows and saves the best time only; it records no progress and fires no
        // win event.
        if (!PlayerInfo.Instance.IsStoryMode)
        {
            ShowMgReplayTimersMessage();
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.win_mg);
            Log.Info(Log.LogType.Developer, $"MiniGame {_mgName} in non-story mode completed", this);
            return;
        }

        if (PlayerInfo.Instance.IsEventDone(_winAction)) //to prevent win event being called twice
        {
            return;
        }

        SkipHintTimerManager.RenewSkipPercent();
        // Stores the per-name replay unlock flag and saves at once.
        SaverAdapter.CommonPlayerSetBool($"replay_unlocked_{_mgName}", true);
        SaverAdapter.Save();

        CheckMgAchievementsOnWin();

        // Only undoes blocking that this instance did in StartGame.
        if (_areMapLocationsBlocked)
        {
            StaticInstance<Map.MapManager>.Instance.UnblockTemporarilyBlockedLocations();
        }
        StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.win_mg);
        InterfaceController.Instance.ShowPanelRequest("inventoryPanel", null);
        AchievementsController.Instance.ExecuteWinEventAndGiveAchievements(_winAction);
        Log.Info(Log.LogType.Developer, $"MiniGame {_mgName} completed", this);
    }


    /// <summary>
    /// Keeps the lowest whole-second time under a per-name key; with none stored, the current time
    /// becomes the best. Example: stored 95 and current 80.4 give 80, which is saved and shown as
    /// best; current 120 leaves 95; a tie is saved again.
    /// </summary>
    protected void ShowMgReplayTimersMessage()
    {
        StopCoroutine(_runningTimerCoroutine);

        int bestTime = SaverAdapter.CommonPlayerHasKey($"replay_timer_{_mgName}")
            ? SaverAdapter.CommonPlayerGetInt($"replay_timer_{_mgName}")
            : (int) _mgReplayTime;
        if ((int) _mgReplayTime <= bestTime)
        {
            bestTime = (int) _mgReplayTime;
            SaverAdapter.CommonPlayerSetInt($"replay_timer_{_mgName}", bestTime);
            SaverAdapter.Save();
        }
        string message = $"{LocalizationController.GetLocalizedString("BonusRoom", "great_work_message")}\n\n{LocalizationController.GetLocalizedString("BonusRoom", "mg_ho_current_time")}\n{TimerMethods.ConvertSecondsToTimeString((int) _mgReplayTime)}\n\n{LocalizationController.GetLocalizedString("BonusRoom", "mg_ho_best_time")}\n{TimerMethods.ConvertSecondsToTimeString(bestTime)}";
        // Closing the message window through its callback leaves the replay.
        InterfaceController.Instance.OpenMessageWindow(message, true, LeaveMgReplay);
    }


    /// <summary>
    /// Stops voices, effects and the replay timer, closes the message, copies the current level
    /// mode into BonusRoomController.Mode before resetting it to none, then loads the BonusRoom
    /// scene.
    /// </summary>
    public void LeaveMgReplay()
    {
        StaticInstance<AudioSystem>.Instance.StopAllVoices();
        StaticInstance<AudioSystem>.Instance.StopAllEffects();
        StopCoroutine(_runningTimerCoroutine);
        InterfaceController.Instance.CloseMessageWindow();
        BonusRoom.BonusRoomController.Mode = PlayerInfo.CurrentLevelMode;
        PlayerInfo.Instance.SetCurrentLevelMode(PlayerInfo.LevelMode.none);
        SceneTransition.SwitchToScene("BonusRoom", null, false);
    }


    /// <summary>
    /// Only separate-scene mini-games are timed; the warning flags when _mgName, which the
    /// achievement checks receive, differs from the scene name ignoring letter case.
    /// </summary>
    protected void StartTrackingMgAchievements()
    {
        if (_isBigMg)
        {
            _runningTimerCoroutine = StartCoroutine(OneMinuteTimer());
            if (_mgName.ToLower() != SceneTransition.Instance.CurrentSceneName.ToLower())
            {
                Debug.LogWarning("Mg scene name != _mgName variable. Please check.");
            }
        }
    }

    protected void CheckMgAchievementsOnWin()
    {
        if (_isBigMg)
        {
            // Already null when OneMinuteTimer finished on its own.
            if (_runningTimerCoroutine != null)
            {
                StopCoroutine(_runningTimerCoroutine);
                _runningTimerCoroutine = null;
            }

            AchievementsController.Instance.CheckTimeAchievement(_mgName, _timer);
        }
        AchievementsController.Instance.CheckHintSkipAchievement(_mgName, false);
    }

    protected IEnumerator OneMinuteTimer()
    {
        _timer = 0f;
        yield return new WaitForSeconds(60);
        _runningTimerCoroutine = null;
        _timer = 61f;
    }

    /// <summary>
    /// Destroying a separate-scene mini-game reports 61 seconds to the time achievement, the same
    /// value as a win after the first minute.
    /// </summary>
    protected void OnDestroy()
    {
        if (_isBigMg)
        {
            StopAllCoroutines();
            AchievementsController.Instance.CheckTimeAchievement(_mgName, 61f);
        }
        if (_parentZone != null)
        {
            _parentZone.OnPreClose.RemoveListener(OnPreclose);
        }
    }

    /// <summary>
    /// Caches the GameObject name on first call.
    /// </summary>
    public string GetName()
    {
        if (_hintableName == null)
        {
            _hintableName = gameObject.name;
        }
        return _hintableName;
    }

    /// <summary>
    /// Resolves the parent zone once, reusing the preclose lookup if it ran, and keeps its name, or
    /// this object's name when there is no zone. While the zone, or this object without a zone, is
    /// active in the hierarchy, hintable means active and not won; otherwise a ZZController zone
    /// with an inactive Gate, or an InvZoneController zone whose named item is not in the
    /// inventory, rules it out.
    /// </summary>
    public virtual bool IsHintable()
    {
        if (!_isHintableInited)
        {
            if (!_isParentZoneChecked)
            {
                _parentZone = GetComponentInParent<ZoneControllerBase>(true);
            }
            // This name is later used to find the zone's item in the inventory.
            _parentZoneName = _parentZone == null ? GetName() : _parentZone.gameObject.name;
            _isHintableInited = true;
        }

        if (_parentZone != null && _parentZone.gameObject.activeInHierarchy || (_parentZone == null && gameObject.activeInHierarchy))
        {
            return gameObject.activeSelf && !IsMgWon();
        }

        if (_parentZone is ZZController && !((ZZController) _parentZone).Gate.activeInHierarchy
            || _parentZone is InvZoneController && Inventory.Instance.FindObjectInInventory(_parentZoneName) == null)
        {
            return false;
        }
        return gameObject.activeSelf && !IsMgWon();
    }

    /// <summary>
    /// Targets the ZZController gate, or else the inventory item named after the parent zone; with
    /// no parent zone it warns and returns null. isResetHint is always set to false.
    /// </summary>
    public virtual List<GameObject> GetHintTarget(ref bool isResetHint)
    {
        isResetHint = false;
        if (_parentZone == null)
        {
            Debug.LogWarning($"{GetType().Name}: {_parentZoneName} has no root and is inactive in hierarchy");
            return null;
        }
        if (_parentZone is ZZController)
        {
            return new List<GameObject> { ((ZZController) _parentZone).Gate };
        }

        return new List<GameObject> { Inventory.Instance.FindObjectInInventory(_parentZoneName) };
    }

    /// <summary>
    /// The base class blocks nothing; subclasses may override this.
    /// </summary>
    public virtual List<string> GetObjectsBlockedByThis()
    {
        return new List<string>();
    }
}
