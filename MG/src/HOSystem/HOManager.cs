/*
 * Runs the hidden-object gameplay layer as one persistent object. It keeps the active HO
 * controller and the currently opened small note in static state, and it forwards input updates,
 * task finds, mark execution and wins to that controller, raising an event each time the
 * controller is assigned. Awake initializes the dialog, task, item and mini-task panels and the
 * miss-click manager, then marks the system loaded; OnDestroy clears the shared state. The
 * remaining static helpers are used by controllers: fade and fly-to-panel effects that animate
 * throwaway copies, input and visibility toggles, mark-lock checks, zone discovery, and hint
 * selection that looks inside an opened note or zone before searching the whole scene.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using GameSystems;


namespace HOSystem
{
    /// <summary>
    /// Implements IGameSystem, whose Initialize, Load and Unload are called explicitly from the
    /// Unity lifecycle methods below rather than by an outside system.
    /// </summary>
    public class HOManager : MonoBehaviour, IGameSystem
    {
        /// <summary>
        /// Assigned only by the first instance to run Initialize. CurrentHO and the effect methods
        /// read it, so they need a manager to have already woken.
        /// </summary>
        public static HOManager Instance;
        /// <summary>
        /// Particle prefab spawned by HideSpriteWithFx. Its ParticleSystem shape takes the hidden
        /// object's sprite.
        /// </summary>
        public GameObject FindParticlePrefab;
        /// <summary>
        /// Floating-text prefab used by ShowTaskTextWithHide. It needs both a Canvas and a
        /// TextMeshProUGUI on its root.
        /// </summary>
        public GameObject FindTextPrefab;
        public GameObject MissclickPrefab;
        /// <summary>
        /// Static backing for CurrentOpenedNote. When it is set, hint search starts inside this
        /// note's zone. Unload resets it to null.
        /// </summary>
        static private HOSmallNoteController _currentOpenedNote;

        public HODialogWinController DialogWin;
        public TaskPanelController TaskPanel;
        public ItemPanelController ItemPanel;
        public MiniTaskPanelController MiniTaskPanel;

        /// <summary>
        /// Held on the instance but reached through the static CurrentHO, so it lives only as long
        /// as Instance.
        /// </summary>
        private HOControllerBase _currentHO { get; set; }
        /// <summary>
        /// Both accessors go through Instance, so they need Instance to be assigned first.
        /// </summary>
        public static HOControllerBase CurrentHO
        {
            get => Instance._currentHO;
            set
            {
                Instance._currentHO = value;
                // Fires on every assignment, including null or the same controller again.
                // Subscribers cannot tell a real change from a re-assignment.
                OnCurrentHoChanged?.Invoke();
            }
        }
        public static event Action OnCurrentHoChanged;
        /// <summary>
        /// Plain static pass-through with no event. Hint search reads it to choose which zone to
        /// search first.
        /// </summary>
        public static HOSmallNoteController CurrentOpenedNote { get => _currentOpenedNote; set => _currentOpenedNote = value; }

        public bool IsInitialized { get; private set; }
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// Initialize runs before Load, so IsLoaded turns true only after every panel and the
        /// miss-click manager have been initialized.
        /// </summary>
        private void Awake()
        {
            ((IGameSystem)this).Initialize();
            ((IGameSystem)this).Load();
        }
        /// <summary>
        /// Clears the static controller and note references when this object is destroyed, for
        /// example through DestroyHOManager.
        /// </summary>
        private void OnDestroy()
        {
            ((IGameSystem)this).Unload();
        }

        /// <summary>
        /// Only the first instance claims Instance. Every instance still persists and initializes
        /// the panels it references.
        /// </summary>
        void IGameSystem.Initialize()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            // Keeps the manager alive across scene loads. Because of this, state is cleared in
            // Unload, and the object is destroyed explicitly when going to the main menu.
            DontDestroyOnLoad(gameObject);
            
            DialogWin.Init();
            TaskPanel.Init();
            ItemPanel.Init();
            MiniTaskPanel.Init();

            HOMissClickManager.Init();
        }
        /// <summary>
        /// Only sets the flag; there is no loading work here.
        /// </summary>
        void IGameSystem.Load()
        {
            IsLoaded = true;
        }
        void IGameSystem.Unload()
        {           
            // Writes the backing fields directly, so clearing the controller here does not raise
            // OnCurrentHoChanged.
            _currentHO = null;
            _currentOpenedNote = null;
            IsLoaded = false;
        }

        /// <summary>
        /// Runs after Awake, so Settings.Instance must exist by the time the first frame starts.
        /// DestroyHOManager removes this subscription again.
        /// </summary>
        void Start()
        {
            Settings.Instance.OnGoToMainMenu += DestroyHOManager;
        }
        /// <summary>
        /// Does nothing while no controller is active, so callers can poll it every frame.
        /// </summary>
        public static void UpdateInputs()
        {
            if (CurrentHO != null)
            {
                CurrentHO.UpdateInputs();
            }
        }        
        /// <summary>
        /// When no controller is active, the find is dropped with a warning instead of being
        /// queued.
        /// </summary>
        public static void TaskFound(GameObject sender)
        {          
            if (CurrentHO != null)
            {
                CurrentHO.TaskFound(sender);
            }
            else
            {
                Debug.LogWarning("CurrentHO is null");
            }
        }
        /// <summary>
        /// Calls CurrentHO directly, so a controller must be active when this runs.
        /// </summary>
        public static void MarkExecute(string markName)
        {
            CurrentHO.MarkExecute(markName);
        }
       
        /// <summary>
        /// Like MarkExecute, this needs an active controller.
        /// </summary>
        public static void Win()
        {
            CurrentHO.Win();
        }

        #region EffectMethods
        /// <summary>
        /// Leaves the original object untouched and fades a copy of it over 0.6 s, with particles
        /// shaped like its sprite. The caller must hide or remove the original. The copy is built
        /// from the SpriteRenderer if one is present, otherwise from the Image. If neither is
        /// found, nothing is shown, but functionEnd is still scheduled.
        /// </summary>
        public static void HideSpriteWithFx(GameObject spriteGO, Action functionEnd = null)
        {
            // One duration drives the alpha fades, the copy's destruction and the functionEnd
            // timer, so all three finish together.
            float speedHideSprite = 0.6f;
            //SpriteRenderer
            if (spriteGO.GetComponent<SpriteRenderer>() != null)
            {
                GameObject spriteCopyGO = Instantiate(spriteGO, spriteGO.transform.parent);
                SetInputGameObject(spriteCopyGO, false); //to block input on the new unused object

                Vector3 positionTemp = spriteCopyGO.transform.position;
                // The copy goes to z = -50 and its particles to z = -51 (one unit further along
                // negative z), so the two never share a depth with the original.
                positionTemp.z = -50;
                spriteCopyGO.transform.position = positionTemp;

                //anim sprite and all child sprites and text
                foreach (SpriteRenderer spriteRendererCopyTo in spriteCopyGO.GetComponentsInChildren<SpriteRenderer>())
                {
                    // Fades every SpriteRenderer in the copy, including children, from alpha 1 to
                    // 0. Only children that are active are found.
                    ProgramAnimationsManager.AnimateSpriteAlpha(spriteRendererCopyTo, 1, 0, speedHideSprite);
                }
                // Destroys the copy once the fade is done. The particles are not destroyed here.
                ProgramAnimationsManager.StartTimer(speedHideSprite, () => { Destroy(spriteCopyGO); });
                foreach (TextMeshProUGUI tempText in spriteCopyGO.GetComponentsInChildren<TextMeshProUGUI>())
                {
                    ProgramAnimationsManager.AnimateTextAlpha(tempText, 1, 0, speedHideSprite);
                }

                //particles
                GameObject particlesGO = Instantiate(Instance.FindParticlePrefab, spriteGO.transform.position,
                    spriteGO.transform.rotation, spriteGO.transform.parent);
                Vector3 positionParticlesTemp = spriteGO.transform.position;
                positionParticlesTemp.z = -51;
                particlesGO.transform.position = positionParticlesTemp;
                // ShapeModule is a struct wrapper, but in Unity setting its sprite writes through
                // to the particle system.
                ParticleSystem.ShapeModule shapeModule = particlesGO.GetComponent<ParticleSystem>().shape;
                shapeModule.sprite = spriteCopyGO.GetComponent<SpriteRenderer>().sprite;
            }
            //Image
            else if (spriteGO.GetComponent<Image>() != null)
            {
                // UI version of the same effect. It uses smaller z offsets (-4 for the copy, -5
                // for particles) and turns off raycasting instead of colliders.
                GameObject spriteCopyGO = Instantiate(spriteGO, spriteGO.transform.parent);
                SetInputImage(spriteCopyGO, false); //to block input on the new unused object

                Vector3 positionTemp = spriteCopyGO.transform.position;
                positionTemp.z = -4;
                spriteCopyGO.transform.position = positionTemp;

                //anim Image and all child Image and text
                foreach (Image spriteRendererCopyTo in spriteCopyGO.GetComponentsInChildren<Image>())
                {
                    // Each child Image fades from alpha 1 to 0 over the same 0.6 s.
                    ProgramAnimationsManager.AnimateImageAlpha(spriteRendererCopyTo, 1, 0, speedHideSprite);
                }
                ProgramAnimationsManager.StartTimer(speedHideSprite, () => { Destroy(spriteCopyGO); });
                foreach (TextMeshProUGUI tempText in spriteCopyGO.GetComponentsInChildren<TextMeshProUGUI>())
                {
                    ProgramAnimationsManager.AnimateTextAlpha(tempText, 1, 0, speedHideSprite);
                }

                //particles
                GameObject particlesGO = Instantiate(Instance.FindParticlePrefab, spriteGO.transform.position,
                    spriteGO.transform.rotation, spriteGO.transform.parent);
                Vector3 positionParticlesTemp = spriteGO.transform.position;
                positionParticlesTemp.z = -5;
                particlesGO.transform.position = positionParticlesTemp;
                ParticleSystem.ShapeModule shapeModule = particlesGO.GetComponent<ParticleSystem>().shape;
                shapeModule.sprite = spriteCopyGO.GetComponent<Image>().sprite;
            }

            // Scheduled as its own timer with the same 0.6 s delay. The callback runs even when
            // neither branch matched.
            if (functionEnd != null)
            {
                ProgramAnimationsManager.StartTimer(speedHideSprite, functionEnd);
            }
        }

        /// <summary>
        /// Spawns the floating text at the object's world position with no parent. It rises 100
        /// units while fading over 2 s, then destroys itself.
        /// </summary>
        public static void ShowTaskTextWithHide(GameObject spriteGO, string text)
        {
            GameObject textyGO = Instantiate(Instance.FindTextPrefab,
                spriteGO.transform.position,
                spriteGO.transform.rotation);
            // Sorting order 130 puts the text above the 121 that fly-to-panel copies use.
            textyGO.GetComponent<Canvas>().sortingOrder = 130;
            textyGO.GetComponent<TextMeshProUGUI>().text = text;

            // With no parent, localPosition is the world position, so the rise is 100 world units
            // straight up.
            ProgramAnimationsManager.AnimateLocalPosition(textyGO.transform,
                textyGO.transform.localPosition,
                textyGO.transform.localPosition + new Vector3(0, 100f, 0), 2, null);
            // The fade callback owns the text's destruction. The move animation is given no
            // callback, since both last 2 s.
            ProgramAnimationsManager.AnimateTextAlpha(textyGO.GetComponent<TextMeshProUGUI>(), 1, 0, 2, () =>
            {
                Destroy(textyGO);
            });
        }

        /// <summary>
        /// Animates a copy toward the panel in a three-step chain inside flightTime = 1 s. First it
        /// grows to 1.2x over 0.2 s, then it moves to targetPosition over 0.6 s, then it shrinks to
        /// zero over 0.2 s. Only after the last step is the copy destroyed and functionEnd invoked.
        /// </summary>
        public static void HideFlightToPanel(GameObject spriteGO, Vector3 targetPosition, Action functionEnd)
        {
            GameObject spriteCopyGO = Instantiate(spriteGO, spriteGO.transform.parent);
            SetInputGameObject(spriteCopyGO, false); //to block input on the new unused object
            // Unparenting keeps the world position, rotation and scale by default. The localScale
            // read below is therefore the world-equivalent scale, and later moves are not affected
            // by the old parent.
            spriteCopyGO.transform.SetParent(null);

            //SpriteRenderer sorting
            foreach (SpriteRenderer spriteRendererCopyTo in spriteCopyGO.GetComponentsInChildren<SpriteRenderer>())
            {
                // Every sprite and canvas in the copy gets order 121, so the whole copy draws as
                // one layer on top while it flies.
                spriteRendererCopyTo.sortingOrder = 121;
            }

            //Image sorting
            if (spriteCopyGO.GetComponent<Image>() != null)
            {
                // An Image has no sorting order of its own, so a Canvas is added to carry one. The
                // loop below also sets it to 121.
                Canvas imageCanvas = spriteCopyGO.AddComponent<Canvas>();
                imageCanvas.sortingOrder = 121;
            }

            foreach (Canvas canvasToSortingLayers in spriteCopyGO.GetComponentsInChildren<Canvas>())
            {
                canvasToSortingLayers.sortingOrder = 121;
            }

            float flightTime = 1f;
            // Keeps x and y from the copy but forces z to 0.01. All three scale stages share that
            // depth scale.
            Vector3 baseScale = new Vector3(spriteCopyGO.transform.localScale.x,
                spriteCopyGO.transform.localScale.y, 0.01f);
            // For example, a copy at scale (2, 2) grows to (2.4, 2.4, 0.01) in the first step.
            Vector3 scaleStartFly = new Vector3(baseScale.x * 1.2f,
                baseScale.y * 1.2f, baseScale.z);
            Vector3 scaleStartFinish = new Vector3(0, 0, baseScale.z);

            // The steps are declared in reverse order because each lambda captures the next step.
            // step3 must exist before step2 can pass it as a callback.
            Action step3 = () =>
            {
                ProgramAnimationsManager.AnimateLocalScale(spriteCopyGO.transform,
                    scaleStartFly,
                    scaleStartFinish, flightTime / 5f, () =>
                    {
                        Destroy(spriteCopyGO);
                        functionEnd?.Invoke();
                    });
            };

            Action step2 = () =>
            {
                // The start position is read when step2 runs, after the scale-up, not when the
                // chain starts.
                ProgramAnimationsManager.AnimatePosition(spriteCopyGO.transform,
                    spriteCopyGO.transform.position,
                    targetPosition, flightTime * 3 / 5, step3);
            };
            // Starts the chain with step 1. Steps 2 and 3 run only through completion callbacks.
            ProgramAnimationsManager.AnimateLocalScale(spriteCopyGO.transform,
                baseScale,
                scaleStartFly, flightTime / 5f, step2);
        }

        #endregion EffectMethods


        #region HelperMethods

        /// <summary>
        /// Toggles every Collider2D in the hierarchy. Colliders on inactive children are skipped by
        /// GetComponentsInChildren. Image raycasting is toggled only when the root itself has an
        /// Image.
        /// </summary>
        public static void SetInputGameObject(GameObject gameObject, bool isActive)
        {
            if (gameObject == null) return;
            
            Collider2D[] listRenderer =
                gameObject.GetComponentsInChildren<Collider2D>();
            for (int i = 0; i < listRenderer.Length; i++)
            {
                listRenderer[i].enabled = isActive;
            }

            if (gameObject.GetComponent<Image>() != null)
            {
                SetInputImage(gameObject, isActive);
            }
        }

        /// <summary>
        /// GameObject.Find sees only active objects, so a name that belongs to an inactive object
        /// is logged as not found.
        /// </summary>
        public static void SetInputGameObjectByName(string objectName, bool isInput)
        {
            GameObject sprite = GameObject.Find(objectName);
            if (sprite)
            {
                SetInputGameObject(sprite, isInput);
            }
            else
            {
                Debug.LogWarning("Object with name '" +  objectName  + "' not found!");
            }
        }
        /// <summary>
        /// Has no null guard, so callers pass a live object. Only Images on active children are
        /// toggled.
        /// </summary>
        public static void SetInputImage(GameObject gameObject, bool isInput)
        {
            Image[] listRenderer =
                gameObject.GetComponentsInChildren<Image>();
            for (int i = 0; i < listRenderer.Length; i++)
            {
                listRenderer[i].raycastTarget = isInput;
            }
        }
        /// <summary>
        /// GameObject.Find returns only active objects, so an object that is already inactive is
        /// reported as not found here.
        /// </summary>
        public static void SetActiveGameObjectByName(string objectName, bool isActive)
        {
            GameObject sprite = GameObject.Find(objectName);
            if (sprite)
            {
                sprite.SetActive(isActive);
            }
            else
            {
                Debug.LogWarning("Object with name '" + objectName + "' not found!");
            }
        }

        /// <summary>
        /// Returns the first task in list order whose ListTaskGameObjects contains the object, or
        /// null. If several tasks list it, the earliest one wins.
        /// </summary>
        public static HOTask GetTaskByTaskGameObject(List<HOTask> taskList, GameObject spriteName)
        {
            for (int i = 0; i < taskList.Count; i++)
            {
                HOTask hoTask = taskList[i];
                for (int k = 0; k < hoTask.ListTaskGameObjects.Count; k++)
                {
                    if (hoTask.ListTaskGameObjects[k] == spriteName)  
                    {
                        return hoTask;
                    }
                        
                }
            }
            return null;
        }
        /// <summary>
        /// Matches either side of a pair. It returns the first pair in list order, or null.
        /// </summary>
        public static HOPairTask GetPairTaskByObject(List<HOPairTask> pairTaskList, GameObject go)
        {
            for (int i = 0; i < pairTaskList.Count; i++)
            {
                HOPairTask hoTask = pairTaskList[i];
                if (hoTask.Object1 == go || hoTask.Object2 == go)
                {
                    return hoTask;
                }
            }
            return null;
        }

        /// <summary>
        /// Depth-first recursion over every child. transform.GetChild also reaches inactive
        /// children. Only renderers and text are toggled, so objects stay active and their
        /// colliders and scripts keep running.
        /// </summary>
        public static void SetVisibleGameObject(GameObject gameobject, bool isVisible)
        {
            SetVisibleGameObjectWithoutChild(gameobject, isVisible);

            for (int i = 0; i < gameobject.transform.childCount; i++)
            {
                SetVisibleGameObject(gameobject.transform.GetChild(i).gameObject, isVisible);
            }
        }

        /// <summary>
        /// Unlike the other by-name helpers, this one searches through FindObjectsByName, which
        /// includes inactive objects.
        /// </summary>
        public static void SetVisibleGameObjectByName(string objectName, bool isVisible)
        {
            GameObject sprite = Instance.FindObjectsByName(objectName);
            if (sprite)
            {
                SetVisibleGameObject(sprite, isVisible);
            }
            else
            {
                Debug.LogWarning("Object with name '" + objectName + "' not found!");
            }
        }

        /// <summary>
        /// A SpriteRenderer takes precedence: the Image is only checked when there is no
        /// SpriteRenderer. Text is toggled on its own either way.
        /// </summary>
        public static void SetVisibleGameObjectWithoutChild(GameObject gameobject, bool isVisible)
        {
            //SpriteRenderer
            SpriteRenderer spriteRenderer = gameobject.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.enabled = isVisible;
            }
            else
            {
                //Image
                Image image = gameobject.GetComponent<Image>();
                if (image != null)
                {
                    image.enabled = isVisible;
                }
            }

            //Text
            TextMeshProUGUI text = gameobject.GetComponent<TextMeshProUGUI>();
            if (text != null)
            {
                text.enabled = isVisible;
            }	
        }

        /// <summary>
        /// Returns the hint objects and reports through idResetHint whether using the hint should
        /// reset it. A UniversalHOController supplies both values itself. For other controllers,
        /// the flag is true if any hint object carries one of the four found or mark click-event
        /// components. For example, with [A, B] where only B has OnHOMarkExecuteClickEvent, the
        /// result is true. With no active controller, it returns null and leaves the flag
        /// unchanged.
        /// </summary>
        public static List<GameObject> GetHintInfo(ref bool idResetHint)
        {
            if (CurrentHO != null)
            {
                if (CurrentHO is UniversalHOController)
                {
                    UniversalHOHintAction hintAction = ((UniversalHOController) CurrentHO).GetHintAction();
                    idResetHint = hintAction.IsResetHint;
                    return hintAction.GameObjectsForHint;
                }
                else
                {
                    List<GameObject> goList = CurrentHO.GetHintInfo();
                
                    // The flag starts false, so an empty or null list reports no reset.
                    idResetHint = false;
                    if (goList != null)
                    {
                        for (int i = 0; i < goList.Count; i++)
                        {
                            if (goList[i].GetComponent<OnHOSpriteFoundClickEvent>() != null
                                || goList[i].GetComponent<OnHOSpriteForceFoundClickEvent>() != null
                                || goList[i].GetComponent<OnHOMarkExecuteClickEvent>() != null
                                || goList[i].GetComponent<OnHOMarkForceExecuteClickEvent>() != null)
                            {
                                idResetHint = true;
                                break;
                            }
                        }
                    }
                    return goList;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the first zone in childZonesOfScene order whose area, including its child zones,
        /// contains the objects. If none does, it returns null, and the hint search treats the
        /// objects as lying outside every zone.
        /// </summary>
        public static HOZoneComponent GetParentZoneForGameObject(List<GameObject> gameObjects, HOController hOController)
        {
            foreach (HOZoneComponent hoZoneComponent in hOController.childZonesOfScene)
            {
                if (hoZoneComponent.IsGameObjectsInThisZoneAndChildZones(gameObjects))
                {
                    return hoZoneComponent;
                }
            }
            return null;
        }

        /// <summary>
        /// A mark is locked while any mark that is not yet done lists its name in UnlockOtherMarks.
        /// For example, if A is undone and its UnlockOtherMarks holds "B", then B is locked. Once A
        /// is done, B unlocks, unless another undone mark also lists it. An empty marksList returns
        /// false.
        /// </summary>
        public static bool IsMarkLockedByOtherMarks(HOMark hOMark, List<HOMark> marksList, HOStageBase hOStage)
        {
            bool isLock = false;
            for (int i = 0; i < marksList.Count; i++)
            {
                if (!hOStage.IsEventDone(marksList[i].MarkName))
                {
                    for (int m = 0; m < marksList[i].UnlockOtherMarks.Count; m++)
                    {
                        if (marksList[i].UnlockOtherMarks[m] == hOMark.MarkName)
                        {
                            isLock = true;
                            // Leaves the inner loop. The check after it leaves the outer loop, so
                            // the scan stops at the first locking mark.
                            break;
                        }
                    }
                }
                if (isLock)
                {
                    break;
                }
            }
            return isLock;
        }
        /// <summary>
        /// Same rule as the HOStageBase version, but reads event completion from a mini-HO stage.
        /// </summary>
        public static bool IsMarkLockedByOtherMarks(HOMark hOMark, List<HOMark> marksList, MiniHOStageBase hOStage)
        {
            bool isLock = false;
            for (int i = 0; i < marksList.Count; i++)
            {
                if (!hOStage.IsEventDone(marksList[i].MarkName))
                {
                    for (int m = 0; m < marksList[i].UnlockOtherMarks.Count; m++)
                    {
                        if (marksList[i].UnlockOtherMarks[m] == hOMark.MarkName)
                        {
                            isLock = true;
                            break;
                        }
                    }
                }
                if (isLock)
                {
                    break;
                }
            }
            return isLock;
        }

        /// <summary>
        /// The object version of the lock rule. An object is locked while any undone mark lists it,
        /// by reference, in UnlockObjects.
        /// </summary>
        public static bool IsGameObjectLockedByMarks(GameObject go, List<HOMark> marksList, HOStageBase hOStage)
        {
            bool isLock = false;
            for (int i = 0; i < marksList.Count; i++)
            {
                
                if (!hOStage.IsEventDone(marksList[i].MarkName))
                {
                    for (int m = 0; m < marksList[i].UnlockObjects.Count; m++)
                    {
                        if (marksList[i].UnlockObjects[m] == go)
                        {
                            isLock = true;
                            break;
                        }
                    }
                }

                if (isLock)
                {
                    break;
                }
            }
            return isLock;
        }
        /// <summary>
        /// Mini-HO stage version of the object lock check, with the same early exit.
        /// </summary>
        public static bool IsGameObjectLockedByMarks(GameObject go, List<HOMark> marksList, MiniHOStageBase hOStage)
        {
            bool isLock = false;
            for (int i = 0; i < marksList.Count; i++)
            {

                if (!hOStage.IsEventDone(marksList[i].MarkName))
                {
                    for (int m = 0; m < marksList[i].UnlockObjects.Count; m++)
                    {
                        if (marksList[i].UnlockObjects[m] == go)
                        {
                            isLock = true;
                            break;
                        }
                    }
                }

                if (isLock)
                {
                    break;
                }
            }
            return isLock;
        }

        /// <summary>
        /// Adds an HOZoneComponent to every GateToZzController and HOSmallNoteController in the
        /// scene, inactive ones included. It returns only the zones that have no parent zone. Each
        /// call adds another component to the same objects.
        /// </summary>
        public static List<HOZoneComponent> AddAndInitAndReturnWithounParentHOZones()
        {
            List<HOZoneComponent> hoZoneComponents = new List<HOZoneComponent>();
            List<HOZoneComponent> withoutParentHOZoneComponents = new List<HOZoneComponent>();

            GateToZzController[] gateToZzControllers = FindObjectsOfType<GateToZzController>(true);
            for (int i = 0; i < gateToZzControllers.Length; i++)
            {
                hoZoneComponents.Add(gateToZzControllers[i].gameObject.AddComponent<HOZoneComponent>());
            }

            HOSmallNoteController[] smallNotes = FindObjectsOfType<HOSmallNoteController>(true);
            for (int i = 0; i < smallNotes.Length; i++)
            {
                hoZoneComponents.Add(smallNotes[i].gameObject.AddComponent<HOZoneComponent>());
            }

            // All components are added before any Init runs, and every Init finishes before
            // ParentHOZoneComponents is read. So each zone initializes while all the other new
            // zones already exist.
            foreach (HOZoneComponent hoZoneComponent in hoZoneComponents)
            {
                hoZoneComponent.Init();
            }
            foreach (HOZoneComponent hoZoneComponent in hoZoneComponents)
            {
                if (hoZoneComponent.ParentHOZoneComponents == null)
                {
                    withoutParentHOZoneComponents.Add(hoZoneComponent);
                }
            }
            return withoutParentHOZoneComponents;
        }

        

        /// <summary>
        /// Mini-HO version. It only covers small notes under the nearest ZoneControllerBase
        /// ancestor of the given object, inactive ones included. That ancestor must exist, and
        /// there is no gate scan.
        /// </summary>
        public static List<HOZoneComponent> AddAndInitAndReturnWithounParentHOZonesMiniHO(GameObject miniHOController)
        {
            
            List<HOZoneComponent> hoZoneComponents = new List<HOZoneComponent>();
            List<HOZoneComponent> withoutParentHOZoneComponents = new List<HOZoneComponent>();

            
            HOSmallNoteController[] smallNotes = miniHOController.
                GetComponentInParent<ZoneControllerBase>(true).GetComponentsInChildren<HOSmallNoteController>(true);
            for (int i = 0; i < smallNotes.Length; i++)
            {
                hoZoneComponents.Add(smallNotes[i].gameObject.AddComponent<HOZoneComponent>());
            }

            foreach (HOZoneComponent hoZoneComponent in hoZoneComponents)
            {
                hoZoneComponent.Init();
            }
            foreach (HOZoneComponent hoZoneComponent in hoZoneComponents)
            {
                if (hoZoneComponent.ParentHOZoneComponents == null)
                {
                    withoutParentHOZoneComponents.Add(hoZoneComponent);
                }
            }
            return withoutParentHOZoneComponents;
        }

        /// <summary>
        /// Returns true for an empty list. It stops at the first object that is inactive in the
        /// hierarchy.
        /// </summary>
        public static bool IsAllGameObjectsInListAreActive(List<GameObject> goList)
        {
            bool isAllGameObjectsActive = true;
            foreach (GameObject go in goList)
            {
                if (!go.activeInHierarchy)
                {
                    isAllGameObjectsActive = false;
                    break;
                }
            }
            return isAllGameObjectsActive;
        }
       
        /// <summary>
        /// Builds candidate hint targets in stages. The focus zone is the opened note, or else the
        /// active ZZ zone's gate. Actions inside that zone contribute their hint points if all are
        /// active; actions outside it contribute any active child zone that holds them. If nothing
        /// is found, an open note asks its big note for positions. If there is still nothing, the
        /// note and zone are closed, and the search falls through to a scene-wide pass in the same
        /// call.
        /// </summary>
        public static List<List<GameObject>> GetListHintGameObjectsForAvailableActionList(List<HOHintAction> availableActionList, HOController hOController)
        {
            //vars
            List<List<GameObject>> objectsForShowHintPointList = new List<List<GameObject>>();
            //#625--- get possible zones
            HOZoneComponent currentOpenedNoteZoneComponent = null;
            // An open note takes priority over an active ZZ zone, so the zone's gate is used only
            // when no note is open.
            if (CurrentOpenedNote != null)
            {
                currentOpenedNoteZoneComponent = CurrentOpenedNote.GetComponent<HOZoneComponent>();
            }
            else if (PlayerInfo.Instance.ActiveZone != null && PlayerInfo.Instance.ActiveZone is ZZController)
            {
                currentOpenedNoteZoneComponent = ((ZZController)PlayerInfo.Instance.ActiveZone).Gate.GetComponent<HOZoneComponent>();
            }
            

            //#625--- check current opened note
            if (currentOpenedNoteZoneComponent != null)
            {
                //current opened note is not NULL
                foreach (HOHintAction hoHintAction in availableActionList)
                {
                    //check object in note
                    if (currentOpenedNoteZoneComponent.IsGameObjectsInThisZone(hoHintAction.ObjectsForCheckIsAvailable))
                    {
                        // An action inside the focus zone is offered only when every one of its
                        // hint-point objects is active. Otherwise it adds nothing in this stage.
                        bool isAllObjectsActive = true;
                        foreach (GameObject item in hoHintAction.ObjectsForShowHintPoint)
                        {
                            if (!item.activeInHierarchy)
                            {
                                isAllObjectsActive = false;
                                break;
                            }
                        }
                        if (isAllObjectsActive)
                        {
                            objectsForShowHintPointList.Add(hoHintAction.ObjectsForShowHintPoint);
                        }
                    }
                    else
                    {
                        //check child zones
                        foreach (HOZoneComponent childZoneHoZoneComponent in currentOpenedNoteZoneComponent.ChildHOZoneComponents)
                        {
                            // A child zone is added once for each action it contains, so the same
                            // zone can appear several times. The result then weighs it more when a
                            // variant is picked at random.
                            if (childZoneHoZoneComponent.IsGameObjectsInThisZoneAndChildZones(hoHintAction.ObjectsForCheckIsAvailable) && childZoneHoZoneComponent.gameObject.activeInHierarchy)
                            {
                                List<GameObject> mainZoneObject = new List<GameObject>();
                                mainZoneObject.Add(childZoneHoZoneComponent.gameObject);
                                objectsForShowHintPointList.Add(mainZoneObject);
                            }
                        }
                    }
                }
                //#625--- check subNotes
                if (objectsForShowHintPointList.Count == 0 && CurrentOpenedNote != null)
                {
                    List<GameObject> goListTemp = new List<GameObject>();
                    foreach (HOHintAction hoHintAction in availableActionList)
                    {
                        if(currentOpenedNoteZoneComponent.IsGameObjectsInThisZone(hoHintAction.ObjectsForCheckIsAvailable))
                        {
                            goListTemp.AddRange(hoHintAction.ObjectsForCheckIsAvailable);
                            
                        }
                    }
                    if (goListTemp.Count > 0)
                    {
                        // The big note maps those objects to its own hint positions, which may be
                        // lists of any length.
                        objectsForShowHintPointList.AddRange(CurrentOpenedNote.BigNote.GetComponentInChildren<HOBigNoteController>().GetHintPositionsForObjects(goListTemp));
                    }         
                }
                
                // if no hint in this panel
                if (objectsForShowHintPointList.Count == 0)
                {
                    if (CurrentOpenedNote != null)
                    {
                        CurrentOpenedNote.BigNote.GetComponentInChildren<HOBigNoteController>().CloseNote(null, true);
                    }

                    if (PlayerInfo.Instance.ActiveZone != null && PlayerInfo.Instance.ActiveZone is ZZController)
                    {
                        ((ZZController)PlayerInfo.Instance.ActiveZone).CloseZone();
                    }
                }
            }

            //#625--- try to search another objects
            if (objectsForShowHintPointList.Count == 0)
            {
                foreach (HOHintAction hoHintAction in availableActionList)
                {
                    // An action gets its own hint points only when all its check objects are
                    // active and none sits in a zone. Otherwise, every active scene zone that
                    // contains those objects is offered instead.
                    if (IsAllGameObjectsInListAreActive(hoHintAction.ObjectsForCheckIsAvailable)
                       && GetParentZoneForGameObject(hoHintAction.ObjectsForCheckIsAvailable, hOController) == null)
                    {
                        objectsForShowHintPointList.Add(hoHintAction.ObjectsForShowHintPoint);
                    }
                    else
                    {
                        foreach (HOZoneComponent hoZoneComponent in hOController.childZonesOfScene)
                        {
                            if (hoZoneComponent.IsGameObjectsInThisZoneAndChildZones(hoHintAction.ObjectsForCheckIsAvailable) && hoZoneComponent.gameObject.activeInHierarchy)
                            {
                                List<GameObject> goList = new List<GameObject>();
                                goList.Add(hoZoneComponent.gameObject);
                                objectsForShowHintPointList.Add(goList);
                            }
                        }
                    }
                }
            }
            return objectsForShowHintPointList;
        }

        /// <summary>
        /// Same staged search for a mini-HO controller, with three differences. No ZZ zone fallback
        /// is used, only the opened note can close, and in the scene-wide stage an action with all
        /// objects active is offered directly, even when it sits inside a zone.
        /// </summary>
        public static List<List<GameObject>> GetListHintGameObjectsForAvailableActionList(List<HOHintAction> availableActionList, MiniHOController hOController)
        {
            //vars
            List<List<GameObject>> objectsForShowHintPointList = new List<List<GameObject>>();

            //#625--- get possible zones + opened note
            HOZoneComponent currentOpenedNoteZoneComponent = null;
            if (CurrentOpenedNote != null)
            {
                currentOpenedNoteZoneComponent = CurrentOpenedNote.GetComponent<HOZoneComponent>();
            }


            //#625--- check current opened note
            if (currentOpenedNoteZoneComponent != null)
            {
                //current opened note is not NULL
                foreach (HOHintAction hoHintAction in availableActionList)
                {
                    //check object in note
                    if (currentOpenedNoteZoneComponent.IsGameObjectsInThisZone(hoHintAction.ObjectsForCheckIsAvailable))
                    {
                        bool isAllObjectsActive = true;
                        foreach (GameObject item in hoHintAction.ObjectsForShowHintPoint)
                        {
                            if (!item.activeInHierarchy)
                            {
                                isAllObjectsActive = false;
                                break;
                            }
                        }
                        if (isAllObjectsActive)
                        {
                            objectsForShowHintPointList.Add(hoHintAction.ObjectsForShowHintPoint);
                        }
                    }
                    else
                    {
                        //check child zones
                        foreach (HOZoneComponent childZoneHoZoneComponent in currentOpenedNoteZoneComponent.ChildHOZoneComponents)
                        {
                            if (childZoneHoZoneComponent.IsGameObjectsInThisZoneAndChildZones(hoHintAction.ObjectsForCheckIsAvailable) && childZoneHoZoneComponent.gameObject.activeInHierarchy)
                            {
                                List<GameObject> mainZoneObject = new List<GameObject>();
                                mainZoneObject.Add(childZoneHoZoneComponent.gameObject);
                                objectsForShowHintPointList.Add(mainZoneObject);
                            }
                        }
                    }
                }
                //#625--- check subNotes
                if (objectsForShowHintPointList.Count == 0 && CurrentOpenedNote != null)
                {
                    List<GameObject> goListTemp = new List<GameObject>();
                    foreach (HOHintAction hoHintAction in availableActionList)
                    {
                        if (currentOpenedNoteZoneComponent.IsGameObjectsInThisZone(hoHintAction.ObjectsForCheckIsAvailable))
                        {
                            goListTemp.AddRange(hoHintAction.ObjectsForCheckIsAvailable);

                        }
                    }
                    if (goListTemp.Count > 0)
                    {
                        objectsForShowHintPointList.AddRange(CurrentOpenedNote.BigNote.GetComponentInChildren<HOBigNoteController>().GetHintPositionsForObjects(goListTemp));
                    }

                }

                // if no hint in this panel
                if (objectsForShowHintPointList.Count == 0)
                {
                    if (CurrentOpenedNote != null)
                    {
                        CurrentOpenedNote.BigNote.GetComponentInChildren<HOBigNoteController>().CloseNote(null, true);
                    }
                }
            }

            //#625--- try to search another objects
            if (objectsForShowHintPointList.Count == 0)
            {
                foreach (HOHintAction hoHintAction in availableActionList)
                {
                    if (IsAllGameObjectsInListAreActive(hoHintAction.ObjectsForCheckIsAvailable))
                    {
                        objectsForShowHintPointList.Add(hoHintAction.ObjectsForShowHintPoint);
                    }
                    else
                    {
                        foreach (HOZoneComponent hoZoneComponent in hOController.childZonesOfScene)
                        {
                            if (hoZoneComponent.IsGameObjectsInThisZoneAndChildZones(hoHintAction.ObjectsForCheckIsAvailable) && hoZoneComponent.gameObject.activeInHierarchy)
                            {
                                List<GameObject> goList = new List<GameObject>();
                                goList.Add(hoZoneComponent.gameObject);
                                objectsForShowHintPointList.Add(goList);
                            }
                        }
                    }
                }
            }
            return objectsForShowHintPointList;
        }
        /// <summary>
        /// Random.Range with int arguments excludes the upper bound, so a count of 3 gives an index
        /// from 0 to 2. An empty list returns default(T), which is null for reference types.
        /// </summary>
        public static T GetOneHintVariant<T>(List<T> objectForHintVariants, bool isRandom = true)
        {
            if (objectForHintVariants.Count != 0)
            {
                if (isRandom)
                {
                    return objectForHintVariants[UnityEngine.Random.Range(0, objectForHintVariants.Count)];
                }
                else
                {
                    return objectForHintVariants[0];
                }
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Scans inactive objects too, either the whole scene or the given root's subtree. The
        /// first name match in array order is returned. When several objects share a name, which
        /// one is found depends on that order.
        /// </summary>
        public static GameObject FindGameObjectOnSceneByName(string name, GameObject rootForFind)
        {
            Transform[] objects;

            if (rootForFind == null)
            {
                objects = FindObjectsOfType<Transform>(true);
            }
            else
            {
                objects = rootForFind.GetComponentsInChildren<Transform>(true);
            }

            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i].gameObject.name == name)
                {
                    return objects[i].gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// A found object is returned as is. The parent and localPosition are applied only to the
        /// dummy made when the name is missing, which is built from the prefab or as an empty
        /// object.
        /// </summary>
        public static GameObject FindGameObjectOnSceneByNameOrCreateIfNotFound(string objectName, GameObject prefab, Transform parent, Vector3 localPosition, GameObject rootForFind)
        {
            GameObject ho = FindGameObjectOnSceneByName(objectName, rootForFind);
            if (ho == null)
            {
                Debug.LogWarning($"Object with name \"{objectName}\" not found! DUMMY created!");

                if (prefab != null)
                {
                    ho = Instantiate(prefab);
                }
                else
                {
                    ho = new GameObject();
                }
                ho.name = objectName;

                ho.transform.SetParent(parent);
                ho.transform.localPosition = localPosition;
            }
            return ho;
        }
        /// <summary>
        /// Null-safe forward, so it can be called while no controller is active.
        /// </summary>
        public static void UpdateLockedTaskIndication()
        {
            if(HOManager.CurrentHO != null)
            {
                HOManager.CurrentHO.UpdateLockedTaskIndication();
            }
        }

        #endregion HelperMethods

        /// <summary>
        /// Replaces each SpriteRenderer on active objects with a non-raycast Image sized to the
        /// sprite's rect in pixels. For example, a 256x128 sprite gets a 256x128 rect. Each sprite
        /// must be assigned, because its rect is read.
        /// </summary>
        public static void ConvertSpriteRendererToImage(GameObject go)
        {
            SpriteRenderer[] spriteRenderers = go.GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer item in spriteRenderers)
            {
                Image img = item.gameObject.AddComponent<Image>();
                img.sprite = item.sprite;
                if (!item.gameObject.TryGetComponent<RectTransform>(out _))
                {
                    item.gameObject.AddComponent<RectTransform>();
                }
                img.rectTransform.sizeDelta = img.sprite.rect.size;
                img.raycastTarget = false;
                // DestroyImmediate removes the renderer right away, so the same object never keeps
                // both a SpriteRenderer and an Image.
                DestroyImmediate(item);
            }
        }

        /// <summary>
        /// Instance method used by SetVisibleGameObjectByName. It finds the first object with this
        /// name among all Transforms, inactive ones included.
        /// </summary>
        public GameObject FindObjectsByName(string name)
        {
            Transform[] objects = FindObjectsOfType<Transform>(true);

            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i].gameObject.name == name)
                {
                    return objects[i].gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Same scan, but only accepts objects that belong to the given scene. This lets the same
        /// name exist in several loaded scenes.
        /// </summary>
        public GameObject FindChildObjectsByName(string name, Scene scene)
        {
            Transform[] objects = FindObjectsOfType<Transform>(true);

            for (int i = 0; i < objects.Length; i++)
            {
                if (objects[i].gameObject.name == name && objects[i].gameObject.scene == scene)
                {
                    return objects[i].gameObject;
                }
            }

            return null;
        }


        /// <summary>
        /// Unsubscribes before destroying, so Settings stops calling a destroyed manager. OnDestroy
        /// then runs Unload and clears the static state.
        /// </summary>
        public void DestroyHOManager()
        {
            Settings.Instance.OnGoToMainMenu -= DestroyHOManager;
            Destroy(gameObject);
        }



    }
}
