/*
 * Runs lists of action steps as coroutines on one persistent instance. Each step goes to an
 * executor chosen by step type from a static table, and the next step starts only after the
 * current one reports IsDone. Before a run, GetIndexOfAvailableStep picks the branch whose
 * IF/ELSEIF/ELSE condition holds according to PlayerInfo's done-event records, and the run ends at
 * the next logic step. Load replays only loading steps synchronously to restore state, then
 * detaches the action from its zones. A counter of unfinished runs backs IsExecuteInProgress, and
 * Unload and the main-menu teardown stop all coroutines and zero it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class Executor : MonoBehaviour, GameSystems.IGameSystem
{
    /// <summary>
    /// Set by Initialize and cleared by StopAndDestroy; the static Execute path dereferences it, so
    /// it needs a live instance.
    /// </summary>
    public static Executor Instance { get; private set; }

    public bool IsExecuteInProgress => _executionsInProgress != 0;
    public bool IsInitialized { get; private set; }

    public bool IsLoaded { get; private set; }

    public static event Action OnInitialized;

    public event Action<GameObject> OnActionExecuteAndSave;

    /// <summary>
    /// Shared by every instance. IF, ELSEIF, ELSE and AND have no entry; the loops in
    /// ExecuteCoroutine and Load stop at logic steps before dispatching, and looking up a type with
    /// no entry throws KeyNotFoundException.
    /// </summary>
    private static Dictionary<STEPTYPE, IStepExecutor> _stepExecutors = new Dictionary<STEPTYPE, IStepExecutor>
    {
        { STEPTYPE.ADDTOINVENTORY, new StepAddToInventoryExecutor() },
        { STEPTYPE.ADDMULTITOINVENTORY, new StepAddMultiToInventoryExecutor() },
        { STEPTYPE.BLOCKLOCATION, new StepBlockLocationExecutor() },
        { STEPTYPE.DELETEFROMINVENTORY, new StepDeleteFromInventoryExecutor() },
        { STEPTYPE.GOTOLOCATION, new StepGoToLocationExecutor() },
        { STEPTYPE.PLAYANIMATION, new StepPlayAnimationExecutor() },
        { STEPTYPE.PLAYSPINEANIMATION, new StepPlaySpineAnimationExecutor() },
        { STEPTYPE.PLAYSOUND, new StepPlaySoundExecutor() },
        { STEPTYPE.PUTONLOCATION, new StepPutOnLocationExecutor() },
        { STEPTYPE.REMOVEFROMLOCATION, new StepRemoveFromLocationExecutor() },
        { STEPTYPE.SAVEACTION, new StepSaveActionExecutor() },
        { STEPTYPE.SETINVICON, new StepSetInvIconExecutor() },
        { STEPTYPE.SETINPUT, new StepSetInputExecutor() },
        { STEPTYPE.SHOWBBT, new StepShowBbtExecutor() },
        { STEPTYPE.STARTDIALOGUE, new StepStartDialogueExecutor() },
        { STEPTYPE.SHOWTUTORIAL, new StepShowTutorialExecutor() },
        { STEPTYPE.SHOWNEWGLOBALTASK, new StepShowNewGlobalTaskExecutor() },
        { STEPTYPE.SHOWVIDEO, new StepPlayVideoExecutor() },
        { STEPTYPE.AUTOGET, new StepAutogetExecutor() },
        { STEPTYPE.CHANGETRAITS, new StepChangeTraitsExecutor() },
        { STEPTYPE.STOPSOUND, new StepStopSoundExecutor() },
        { STEPTYPE.FORCECLOSEZONE, new StepForceCloseZoneExecutor() },
        { STEPTYPE.ZOOMCAMERA, new StepZoomCameraExecutor() },
        { STEPTYPE.DIARYNOTE, new StepAddDiaryNoteExecutor() },
        { STEPTYPE.WAITFORSECONDS, new StepWaitForSecondsExecutor() },
        { STEPTYPE.UNITYEVENT, new StepUnityEventExecutor() },
        { STEPTYPE.CHANGESTATICANIM, new StepChangeStaticAnim() },
        { STEPTYPE.SHOWCUTSCENE, new StepShowCutsceneExecutor() },
        { STEPTYPE.COMPLEXINVINTOGATE, new StepComplexInvIntoGateExecutor() },
        { STEPTYPE.CHANGEINVENTORY, new StepChangeInventoryExecutor() },
    };

    private int _executionsInProgress;

    public void Initialize()
    {
        Instance = this;
        DontDestroyOnLoad(gameObject);
        IsInitialized = true;
        OnInitialized?.Invoke();
    }

    public void Load()
    {
        IsLoaded = true;
    }

    /// <summary>
    /// Also stops coroutines that OnAwakeEvent and OnEnableEvent start through
    /// Instance.StartCoroutine. Stopped runs never reach their decrement or completion callback, so
    /// the counter is zeroed here.
    /// </summary>
    public void Unload()
    {
        StopAllCoroutines();
        _executionsInProgress = 0;
        IsLoaded = false;
    }

    /// <summary>
    /// Leaving for the main menu destroys this executor through StopAndDestroy.
    /// </summary>
    private void Awake()
    {
        ((GameSystems.IGameSystem)this).Initialize();
        ((GameSystems.IGameSystem)this).Load();

        Settings.Instance.OnGoToMainMenu += StopAndDestroy;
    }

    /// <summary>
    /// Returns the Coroutine so callers can yield on the whole run, as OnAwakeEvent does.
    /// </summary>
    public static Coroutine Execute(List<ActionStep> actionSteps, GameObject action = null, Action onComplete = null)
    {
        return Instance.StartCoroutine(ExecuteCoroutine(actionSteps, action, onComplete));
    }

    private static IEnumerator ExecuteCoroutine(List<ActionStep> actionSteps, GameObject action = null, Action executionComplete = null)
    {
        Instance._executionsInProgress++;
        Log.Info(Log.LogType.Developer, "Execute (" + action?.name + "). Total: " + Instance._executionsInProgress, Instance);

        int actionStepsCount = actionSteps.Count;

        int index = 0;

        // The assignment inside the condition only runs for a non-empty list, because
        // GetIndexOfAvailableStep reads the first element. With nothing runnable, an object
        // carrying OnEnableEvent is deactivated so that a later activation raises OnEnable and
        // tries again.
        if (actionStepsCount == 0 || (index = GetIndexOfAvailableStep(actionSteps)) == -1)
        {
            if (action && action.GetComponent<OnEnableEvent>())
                action.SetActive(false);
            Instance._executionsInProgress--;
            Log.Info(Log.LogType.Developer, "Execute Completed (" + action?.name + "). Total " + Instance._executionsInProgress, Instance);
            executionComplete?.Invoke();
            yield break;
        }

        // The zone is captured before any step runs and is reused after the loop, even if the
        // active zone changes meanwhile.
        var zone = PlayerInfo.Instance.ActiveZone;
        if (zone is InvZoneController action2 && action != null)
            action2.NotifyAboutEventExecution(action);
        if (action != null && PlayerInfo.Instance != null)
            PlayerInfo.Instance.OnExecutableEventChanged(action.name);

        // Example: for [IF a, STEP x, STEP y, ELSE, STEP z] with a done, index is 1, x and y run,
        // and the loop stops at ELSE.
        for (int i = index; i < actionStepsCount; ++i)
        {
            ActionStep actionStep = actionSteps[i];

            if (actionStep.IsLogicStep())
                break;

            // IsDone is polled once per frame; a step that never sets it keeps this run and
            // IsExecuteInProgress alive until coroutines are stopped.
            actionStep.IsDone = false;
            _stepExecutors[actionStep.Steptype].Execute(actionStep);

            while (!actionStep.IsDone)
                yield return null;
        }

        Instance._executionsInProgress--;
        Log.Info(Log.LogType.Developer, $"Execute Completed ({action?.name}). Total {Instance._executionsInProgress}", Instance);
        executionComplete?.Invoke();

        if (action && zone)
        {
            // The whole list is searched, so a SAVEACTION in a branch that did not run still
            // removes the action from the zone.
            if (actionSteps.Find(step => step.Steptype == STEPTYPE.SAVEACTION) != null)
            {
                zone.RemoveActionFromList(action);
                Instance.OnActionExecuteAndSave?.Invoke(action);
            }
        }
    }

    /// <summary>
    /// Picks the same branch as Execute but applies only steps whose IsLoadingStep is true, with no
    /// waiting. When no branch is available, it returns before the zone lists are touched.
    /// </summary>
    public static void Load(List<ActionStep> actionSteps, GameObject action = null)
    {
        int actionStepsCount = actionSteps.Count;

        int index = 0;

        if (actionStepsCount == 0 || (index = GetIndexOfAvailableStep(actionSteps)) == -1)
            return;

        for (int i = index; i < actionStepsCount; ++i)
        {
            ActionStep actionStep = actionSteps[i];

            if (actionStep.IsLogicStep())
                break;

            if (actionStep.IsLoadingStep())
            {
                actionStep.IsDone = false;
                LoadStep(actionStep);
            }
        }

        RemoveActionFromZoneActionsListInLoadMode(action);
    }

    /// <summary>
    /// In load mode, adding to inventory is applied as removal from the location. Steptype is
    /// overwritten in place, so the step keeps REMOVEFROMLOCATION afterwards.
    /// </summary>
    private static void LoadStep(ActionStep step)
    {
        if (step.Steptype == STEPTYPE.ADDTOINVENTORY || step.Steptype == STEPTYPE.ADDMULTITOINVENTORY)
            step.Steptype = STEPTYPE.REMOVEFROMLOCATION;
        _stepExecutors[step.Steptype].Load(step);
    }

    /// <summary>
    /// Reverses one step's effect on its Obj: collectible items are shown again at unit scale,
    /// placed objects are hidden, removed objects are shown, and SETINPUT writes the inverse of
    /// step.Bool to the colliders and the raycast flag. Other types are left unchanged.
    /// </summary>
    public static void ResetStep(ActionStep step)
    {
        switch (step.Steptype)
        {
            case STEPTYPE.ADDMULTITOINVENTORY:
            case STEPTYPE.ADDTOINVENTORY:
                step.Obj.SetActive(true);
                step.Obj.transform.localScale = new Vector3(1, 1, 1);
                break;
            case STEPTYPE.PUTONLOCATION:
                step.Obj.SetActive(false);
                break;
            case STEPTYPE.REMOVEFROMLOCATION:
                step.Obj.SetActive(true);
                break;
            case STEPTYPE.SETINPUT:
            {
                foreach (var bbc in step.Obj.GetComponents<BoxCollider2D>())
                    bbc.enabled = !step.Bool;

                foreach (var pc in step.Obj.GetComponents<PolygonCollider2D>())
                    pc.enabled = !step.Bool;

                var img = step.Obj.GetComponent<Image>();
                if (img)
                    img.raycastTarget = !step.Bool;

                var getEventParticles = step.Obj.GetComponent<GetEventParticles>();
                if (getEventParticles)
                    getEventParticles.UpdateState();

                break;
            }
            case STEPTYPE.CHANGESTATICANIM:
                if (_stepExecutors[step.Steptype] is StepChangeStaticAnim stepChangeStaticAnim)
                    stepChangeStaticAnim.ResetStep(step);

                break;
        }
    }

    /// <summary>
    /// Returns the first step to run, or -1, and throws on an empty list. ELSE takes the step after
    /// it, and a met condition also needs each AND that follows it to be met. Example: for [IF a,
    /// AND b, STEP x, ELSE, STEP y] with a done and b not, the AND loop stops at 1, the search
    /// finds ELSE at 3, and the result is 4. With b done too, the result is 2.
    /// </summary>
    public static int GetIndexOfAvailableStep(List<ActionStep> actionSteps)
    {
        if (!actionSteps[0].IsLogicStep())
            return 0;

        List<STEPTYPE> conditions = new List<STEPTYPE> { STEPTYPE.IF, STEPTYPE.ELSEIF, STEPTYPE.ELSE };
        int index = 0;
        while (index < actionSteps.Count && (index = actionSteps.FindIndex(index, a => conditions.Contains(a.Steptype))) != -1)
        {
            ++index;
            if (actionSteps[index - 1].Steptype == STEPTYPE.ELSE)
            {
                if (index < actionSteps.Count && !actionSteps[index].IsLogicStep())
                    return index;
                return -1;
            }

            if (CheckIfEventDone(actionSteps[index - 1]))
            {
                while (index < actionSteps.Count - 1 && (actionSteps[index].Steptype == STEPTYPE.AND && CheckIfEventDone(actionSteps[index])))
                    index++;
                if (index < actionSteps.Count && !actionSteps[index].IsLogicStep())
                    return index;

                // A met condition followed directly by another non-AND logic step ends the search
                // with -1 instead of trying later branches.
                if (index < actionSteps.Count && actionSteps[index].Steptype != STEPTYPE.AND)
                    break;
            }
        }
        return -1;
    }

    private static bool CheckIfEventDone(ActionStep step)
    {
        return PlayerInfo.Instance.IsEventDone(step.String2, step.String1);
    }

    /// <summary>
    /// Climbs past each NestedZoneController to the zone enclosing it and stops after the first
    /// non-nested zone, so every enclosing zone's list drops the action.
    /// </summary>
    private static void RemoveActionFromZoneActionsListInLoadMode(GameObject action)
    {
        if (action == null)
            return;
        ZoneControllerBase zone = action.GetComponentInParent<ZoneControllerBase>(true);
        while (zone != null)
        {
            zone.RemoveActionFromListInLoadingMode(action);
            zone = zone is NestedZoneController nestedZone ? nestedZone.transform.parent.GetComponentInParent<ZoneControllerBase>(true) : null;
        }
    }

    private void OnCheaterChangeScene()
    {
        StopAllCoroutines();
        _executionsInProgress = 0;
    }

    /// <summary>
    /// Unsubscribes first so Settings holds no reference to the destroyed object. Instance is
    /// cleared so that later static Execute calls throw instead of reaching a destroyed component.
    /// </summary>
    private void StopAndDestroy()
    {
        Settings.Instance.OnGoToMainMenu -= StopAndDestroy;
        Instance = null;
        ((GameSystems.IGameSystem)this).Unload();
        Destroy(gameObject);
    }
}
