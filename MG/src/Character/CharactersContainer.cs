/*
 * Manages the on-screen characters: it loads each character prefab synchronously from
 * Addressables, instantiates it under the background root and keeps it with its load handle in a
 * dictionary keyed by character id. Focus changes reparent and rescale characters between the
 * foreground and background roots, and animation calls are forwarded to each CharacterView. Note,
 * get-item and use-item objects are instantiated on a character and pinned to its bones; once such
 * an object finishes, it is tracked until it deactivates and then destroyed. Clear detaches
 * still-tracked objects from characters before removing every character without fading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DialogueSystem.View.Notes;
using Spine.Unity;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utilities;

namespace Character
{
    public sealed class CharactersContainer : MonoBehaviour
    {
        [SerializeField] 
        private Transform _foregroundRoot;
        [SerializeField] 
        private Transform _backgroundRoot;
        [SerializeField] 
        private GameObject _getEventPrefab;
        [SerializeField] 
        private GameObject _useEventPrefab;

        /// <summary>
        /// Primary keys of all Addressables locations found under Characters, read once in Awake;
        /// AddCharacter refuses ids whose key is not in it.
        /// </summary>
        private string[] _charactersInDB;

        /// <summary>
        /// One entry per character id; the stored handle must be released when the view is
        /// destroyed.
        /// </summary>
        private Dictionary<string, CharacterInstance> _characterInstances;
        // Stores set of game objects that are able to react (use or get items) but are temporary (e.g. characters with notes that can be deactivated)
        private List<GameObject> _activeAttachedObjects;


        /// <summary>
        /// Pairs the view with the handle that loaded its prefab, so DestroyCharacterObj can
        /// release the asset.
        /// </summary>
        private struct CharacterInstance
        {
            public AsyncOperationHandle<GameObject> OperationHandle;
            public CharacterView Instance;

            public CharacterInstance(AsyncOperationHandle<GameObject> operationHandle, CharacterView instance)
            {
                OperationHandle = operationHandle;
                Instance = instance;
            }
        }

        private void Awake()
        {
            // Blocks until the location list is loaded, so it is ready before any AddCharacter
            // call.
            _charactersInDB = FindCharactersListInAddressables();
            _characterInstances = new Dictionary<string, CharacterInstance>();
            _activeAttachedObjects = new List<GameObject>();
        }

        public void AddCharacter(string characterId, float positionX, bool needFade = true)
        {
            // Example: id hero becomes Characters/hero.prefab, which must match a key exactly.
            var addressableId = "Characters/" + characterId + ".prefab";

            if (!_charactersInDB.Contains(addressableId))
            {
                Log.Error(Log.LogType.All, $"Requested character ({characterId}) not found in Addressables!", this);
                return;
            }

            var task = Addressables.LoadAssetAsync<GameObject>(addressableId);
            // WaitForCompletion blocks the frame until the prefab is loaded; the instance starts
            // under the background root and, below, at 0.9 scale, the same state
            // SetCharacterActive gives unfocused characters.
            var loadedCharacter = Instantiate(task.WaitForCompletion(), _backgroundRoot);

            var characterView = loadedCharacter.GetComponent<CharacterView>();
            // Dictionary.Add throws on an id already present, so a character must be removed
            // before being added again.
            _characterInstances.Add(characterId, new CharacterInstance(task, characterView));

            // Setting view position
            (loadedCharacter.transform as RectTransform).anchoredPosition = new Vector3(positionX, 0);

            // Scaling background characters
            loadedCharacter.transform.localScale = Vector3.one * 0.9f;

            // Character appearance animation
            if (needFade)
            {
                // Fades from fully transparent to opaque over 0.25 seconds with DOTween.
                characterView.CanvasGroup.alpha = 0f;
                characterView.CanvasGroup.DOFade(1.0f, 0.25f);
            }
            else
            {
                characterView.CanvasGroup.alpha = 1f;
            }
        }

        /// <summary>
        /// Destroys the view and releases its asset. The dictionary entry is removed at once, even
        /// when fading.
        /// </summary>
        public void RemoveCharacter(string characterId, bool needFade = true)
        {
            if (!_characterInstances.TryGetValue(characterId, out var instance))
            {
                Log.Error(Log.LogType.All, $"Requested character ({characterId}) was not instantiated yet", this);
                return;
            }

            // Removing before the fade lets the same id be added again while the old view is still
            // fading out; the callback uses the captured struct, not the dictionary.
            _characterInstances.Remove(characterId);

            // Character disappearance animation
            if (needFade)
            {
                instance.Instance.CanvasGroup
                        .DOFade(0.0f, 0.25f)
                        .OnComplete(() => DestroyCharacterObj(instance));
            }
            else
            {
                DestroyCharacterObj(instance);
            }
        }

        public void Clear()
        {
            // Disable the attached objects - any objects that are still on characters on the run are just detached
            foreach (var attachedObj in _activeAttachedObjects)
            {
                // Reparenting to the container with world position kept, and disabling any bone
                // follower, keeps these objects alive and in place when their character is
                // destroyed below; their coroutines still destroy them after deactivation.
                attachedObj.transform.SetParent(transform, true);

                if (attachedObj.TryGetComponent(out BoneFollowerGraphic boneFollower))
                {
                    boneFollower.enabled = false;
                }
            }

            // Destroy the character view and dispose the addressable asset
            foreach (var (key, instance) in _characterInstances.ToList())
            {
                RemoveCharacter(key, false);
            }

            _characterInstances.Clear();
        }

        #region Character_Methods

        /// <summary>
        /// A null or empty id puts every character in the foreground at full scale; otherwise the
        /// chosen one goes to the foreground at scale 1 and all others to the background at 0.9,
        /// each over 0.25 seconds. An unknown id logs an error and changes nothing.
        /// </summary>
        public void SetCharacterActive(string characterId)
        {
            // Out of focus if characterId is null or empty
            if (string.IsNullOrEmpty(characterId))
            {
                foreach (var (_, instance) in _characterInstances)
                {
                    instance.Instance.transform.DOScale(Vector3.one, 0.25f);
                    instance.Instance.transform.SetParent(_foregroundRoot);
                }

                return;
            }

            if (!_characterInstances.TryGetValue(characterId, out var selectedInstance))
            {
                Log.Error(Log.LogType.All, $"Requested character ({characterId}) was not instantiated yet", this);
                return;
            }

            // Swap the focused character
            foreach (var (id, instance) in _characterInstances)
            {
                var characterView = instance.Instance;

                if (id == characterId)
                {
                    // Scaling character in foreground back to normal
                    characterView.transform.DOScale(Vector3.one, 0.25f);
                    // Character went to the foreground
                    characterView.transform.SetParent(_foregroundRoot);
                }
                else
                {
                    // Scaling character in background
                    characterView.transform.DOScale(Vector3.one * 0.9f, 0.25f);
                    // Character went to the background
                    characterView.transform.SetParent(_backgroundRoot);
                }
            }
        }

        /// <summary>
        /// Unknown ids log an error; otherwise playback and onComplete are handled by
        /// CharacterView.PlayAnimation.
        /// </summary>
        public void PlayCharacterAnimation(string characterId, string animationName, Action onComplete = null,
            bool isLooped = false)
        {
            if (!_characterInstances.TryGetValue(characterId, out var instance))
            {
                Log.Error(Log.LogType.All, $"Requested character ({characterId}) was not instantiated yet", this);
                return;
            }

            instance.Instance.PlayAnimation(animationName, onComplete, isLooped);
        }

        // Load character animation without playing it.
        public void LoadCharacterAnimation(string characterId, string animationName)
        {
            if (!_characterInstances.TryGetValue(characterId, out var instance))
            {
                Log.Error(Log.LogType.All, $"Requested character ({characterId}) was not instantiated yet", this);
                return;
            }

            instance.Instance.LoadAnimation(animationName);
        }

        /// <summary>
        /// Static and blocking; it returns the primary key of every location Addressables finds for
        /// the Characters key.
        /// </summary>
        public static string[] FindCharactersListInAddressables()
        {

            return Addressables.LoadResourceLocationsAsync("Characters").WaitForCompletion()
                .Select((item) => item.PrimaryKey).ToArray();
        }

        #endregion
        

        /// <summary>
        /// The note is created as a child of the character view and then pinned to the bone or
        /// container; if pinning fails it stays at its instantiated place and is still activated
        /// and returned. A null prefab returns null.
        /// </summary>
        public DialogueSmallUniversalNoteController AddCharacterNote(string characterId, int boneIndex, DialogueSmallUniversalNoteController notePrefab)
        {
            if (!_characterInstances.TryGetValue(characterId, out var characterView))
            {
                Log.Error(Log.LogType.All, $"Requested character ({characterId}) was not instantiated yet", this);
                return null;
            }

            if (notePrefab == null)
            {
                return null;
            }

            var noteInstance = Instantiate(notePrefab, characterView.Instance.transform);
            characterView.Instance.CreateBoneFollowerContainer(noteInstance.gameObject, boneIndex);
            noteInstance.gameObject.SetActive(true);
            return noteInstance;
        }

        public OnClickEvent AddCharacterGetEventCommon(string characterId, int boneIndex, InventoryObjectData inventoryObjectData, int multiInventoryIndex, Sprite eventSprite, Vector2 objectSize)
        {
            if (!_characterInstances.TryGetValue(characterId, out var characterView))
            {
                Log.Error(Log.LogType.All, $"Requested character ({characterId}) was not instantiated yet", this);
                return null;
            }

            var onClickEventObj = Instantiate(_getEventPrefab, characterView.Instance.transform);
            var onClickEvent = onClickEventObj.GetComponent<OnClickEvent>();
            // Only the first action step of the prefab's OnClickEvent is configured.
            var getEventStep = onClickEvent.ActionSteps[0];

            getEventStep.InvObj = inventoryObjectData;
            // Multi-inventory data selects ADDMULTITOINVENTORY with the index stored in Int; any
            // other data selects ADDTOINVENTORY and the index is not used.
            getEventStep.Steptype = inventoryObjectData is DefaultMultiInventoryObjectData
                ? STEPTYPE.ADDMULTITOINVENTORY
                : STEPTYPE.ADDTOINVENTORY;
            if (getEventStep.Steptype == STEPTYPE.ADDMULTITOINVENTORY)
            {
                getEventStep.Int = multiInventoryIndex;
            }

            var eventImage = onClickEventObj.GetComponent<UnityEngine.UI.Image>();
            // Without a sprite the image is made fully transparent, so the click area keeps its
            // size but shows nothing.
            if (eventSprite != null)
            {
                eventImage.sprite = eventSprite;
                eventImage.preserveAspect = true;
            }
            else
            {
                eventImage.color = Color.clear;
            }

            // Setting object size
            var rectTransform = onClickEventObj.transform as RectTransform;

            // Sets width and height around the current anchors from objectSize.
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, objectSize.x);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, objectSize.y);

            return AddCharacterGetEvent(characterView, boneIndex, onClickEvent);
        }

        public OnClickEvent AddCharacterGetEventCustom(string characterId, int boneIndex, OnClickEvent getEventPrefab)
        {
            if (!_characterInstances.TryGetValue(characterId, out var characterView))
            {
                Log.Error(Log.LogType.All, $"Requested character ({characterId}) was not instantiated yet", this);
                return null;
            }

            var onClickEvent = Instantiate(getEventPrefab, characterView.Instance.transform);
            return AddCharacterGetEvent(characterView, boneIndex, onClickEvent);
        }

        /// <summary>
        /// Shared tail of both get-event variants: pins the event to the bone, and on completion
        /// schedules its destruction once it deactivates and plays the gives_object sound, then
        /// activates it.
        /// </summary>
        private OnClickEvent AddCharacterGetEvent(CharacterInstance characterView, int boneIndex, OnClickEvent onClickEvent)
        {
            characterView.Instance.CreateBoneFollowerContainer(onClickEvent.gameObject, boneIndex);

            onClickEvent.OnClickEventComplete += () =>
            {
                DestroyAfterDeactivate(onClickEvent.gameObject);
                AudioSystem.Instance.PlayEffectSound(CommonSounds.gives_object);
            };

            onClickEvent.gameObject.SetActive(true);

            return onClickEvent;
        }

        public OnDropEvent AddCharacterUseEventCommon(string characterId, int boneIndex, InventoryObjectData inventoryObjectData, Vector2 objectSize)
        {
            if (!_characterInstances.TryGetValue(characterId, out var characterView))
            {
                Log.Error(Log.LogType.All, $"Requested character ({characterId}) was not instantiated yet", this);
                return null;
            }

            // Unlike the get events, destruction here is wired to the drop success inside
            // CreateUseEvent.
            var onDropEvent = CreateUseEvent(inventoryObjectData, objectSize, characterView.Instance.transform);
            characterView.Instance.CreateBoneFollowerContainer(onDropEvent.gameObject, boneIndex);

            onDropEvent.gameObject.SetActive(true);

            return onDropEvent;
        }

        public OnDropEvent AddCharacterUseEventCustom(string characterId, int boneIndex, OnDropEvent useEventPrefab)
        {
            if (!_characterInstances.TryGetValue(characterId, out var characterView))
            {
                Log.Error(Log.LogType.All, $"Requested character ({characterId}) was not instantiated yet", this);
                return null;
            }

            // Custom use prefabs get no destruction handler here, only bone pinning and
            // activation.
            var onDropEvent = Instantiate(useEventPrefab, characterView.Instance.transform);
            characterView.Instance.CreateBoneFollowerContainer(onDropEvent.gameObject, boneIndex);

            onDropEvent.gameObject.SetActive(true);
            return onDropEvent;
        }

        /// <summary>
        /// Builds a use-item drop target under any parent: sets the item, destroys it after
        /// deactivation once a drop succeeds, and sizes both its rect and BoxCollider2D to
        /// objectSize so the drop area matches the visible size.
        /// </summary>
        public OnDropEvent CreateUseEvent(InventoryObjectData inventoryObjectData, Vector2 objectSize, Transform parent)
        {
            var useEventObj = Instantiate(_useEventPrefab, parent);
            var onDropEvent = useEventObj.GetComponent<OnDropEvent>();

            onDropEvent.InvObj = inventoryObjectData;
            onDropEvent.OnDropSuccess += () => { DestroyAfterDeactivate(useEventObj); };

            // Setting object size
            var rectTransform = useEventObj.transform as RectTransform;
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, objectSize.x);
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, objectSize.y);

            // Setting two-dimensional collider size to rescale effect radius
            useEventObj.GetComponent<BoxCollider2D>().size = objectSize;

            return onDropEvent;
        }
        
        /// <summary>
        /// Null is ignored; otherwise the object is tracked for Clear and a coroutine on this
        /// container waits for it.
        /// </summary>
        public void DestroyAfterDeactivate(GameObject objToDestroy)
        {
            if (objToDestroy == null)
            {
                return;
            }

            _activeAttachedObjects.Add(objToDestroy);
            StartCoroutine(WaitToDestroyEventObject(objToDestroy));
        }

        private IEnumerator WaitToDestroyEventObject(GameObject objToDestroy)
        {
            // Polls once per frame while the object exists and activeSelf is true, so only
            // deactivating the object itself ends the wait, not deactivating a parent. Unity stops
            // the coroutine if this container is disabled or destroyed.
            while (objToDestroy != null && objToDestroy.activeSelf)
            {
                yield return null;
            }
            
            _activeAttachedObjects.Remove(objToDestroy);
            if (objToDestroy != null)
            {
                Destroy(objToDestroy);
            }
        }

        /// <summary>
        /// Destroys the view before releasing the Addressables handle that loaded its prefab.
        /// </summary>
        private static void DestroyCharacterObj(CharacterInstance instance)
        {
            Destroy(instance.Instance.gameObject);
            Addressables.Release(instance.OperationHandle);
        }
    }
}
