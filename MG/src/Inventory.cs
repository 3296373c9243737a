/*
 * Keeps the player's current inventory as a horizontal strip of slot objects, saves which items it
 * holds, and scrolls the strip so that only a fixed number of slots are visible. Each item is an
 * icon object inside a slot, and _inventoryList holds the icons, so any work on a slot goes
 * through transform.parent. Ownership is saved as one bit per item, 32 items to an int, per
 * inventory name in SaverAdapter. The bit position comes from the item's place in AllItemNames,
 * which is assigned from outside. Multi-part and complex items keep extra per-item masks. Adds and
 * removals adjust _leftItemIndex and start scroll or shrink coroutines, which block input on the
 * strip and its arrow buttons until they finish; scrolls run one at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DialogueSystem;
using GameSystems;
using InventorySaveSystem;
using UnityEngine;
using UnityEngine.UI;

public class Inventory : MonoBehaviour, IGameSystem
{
    /// <summary>
    /// Set in Initialize and cleared in OnDestroy; the highlighter and the multi-icon controller
    /// reach the inventory through it.
    /// </summary>
    public static Inventory Instance;

    [SerializeField] private GameObject _slotPrefab;
    [SerializeField] private GameObject _complexSlotPrefab;
    [SerializeField] private GameObject _multiSlotPrefab;
    [SerializeField] private GameObject _complexIconStatePrefab;
    [SerializeField] private GameObject _flyingObjectPrefab;
    [SerializeField] private Button _leftButton;
    [SerializeField] private Button _rightButton;

    /// <summary>
    /// Holds the icon objects (child 0 of each slot) in display order; each icon is named after its
    /// data asset, so names serve as lookup keys.
    /// </summary>
    private List<GameObject> _inventoryList;
    private string _currentInventoryName;
    /// <summary>
    /// Index into _inventoryList of the leftmost visible icon; the visible range runs from this
    /// index to this index + _maxVisibleNumberOfSlots - 1.
    /// </summary>
    private int _leftItemIndex;
    private List<string> _allItemNames;
    /// <summary>
    /// Ownership words for the current inventory: the item at AllItemNames index i lives in word i
    /// / 32 at bit position i % 32, e.g. index 37 is word 1, position 5. Each word is saved under
    /// the key "&lt;inventory&gt;_Inventory_&lt;word&gt;".
    /// </summary>
    private int[] _storedItemsMask;
    [SerializeField] private int _maxVisibleNumberOfSlots = 6;
    /// <summary>
    /// Filled in Initialize with the strip's own group and the groups of both arrow buttons;
    /// LockInventory toggles raycast blocking on all three.
    /// </summary>
    private CanvasGroup[] _canvasesWithLockableInput = new CanvasGroup[3];
    /// <summary>
    /// True while a ScrollCoroutine is moving the strip; later scroll coroutines wait on it, so
    /// scrolls never overlap.
    /// </summary>
    private bool _isScrolling;
    /// <summary>
    /// Horizontal distance the strip moves per scroll step: the slot prefab's width plus the layout
    /// spacing.
    /// </summary>
    private float _distanceBetweenIcons;

    /// <summary>
    /// Static, so listeners can subscribe without a live Instance; raised with the icon's name at
    /// the end of AddItemToInventory.
    /// </summary>
    public static event Action<string> OnAddToInventory;
    /// <summary>
    /// Raised with the old and new names on every ChangeCurrentInventoryName call, including calls
    /// where the two are equal.
    /// </summary>
    public event Action<string, string> OnInventoryChange;

    public List<GameObject> InventoryList => _inventoryList;
    public string CurrentInventoryName => _currentInventoryName;
    public GameObject FlyingObjectPrefab => _flyingObjectPrefab;
    public Button LeftButton => _leftButton;
    public Button RightButton => _rightButton;

    public int LeftItemIndex
    {
        get => _leftItemIndex;
        set => _leftItemIndex = value;
    }

    /// <summary>
    /// The getter is private, and neither this list nor StoredItemsMask is ever created in this
    /// class, so both must be assigned before any add, delete or save call indexes into them.
    /// </summary>
    public List<string> AllItemNames
    {
        private get => _allItemNames;
        set => _allItemNames = value;
    }

    public int[] StoredItemsMask
    {
        private get => _storedItemsMask;
        set => _storedItemsMask = value;
    }

    public bool IsInitialized { get; private set; }

    public bool IsLoaded { get; private set; }

    /// <summary>
    /// Must run before Load and before any scroll. It caches the step distance, e.g. a 100-wide
    /// slot with 20 spacing gives 120 units per item, and it caches the canvas groups that
    /// LockInventory relies on.
    /// </summary>
    public void Initialize()
    {
        Instance = this;
        _distanceBetweenIcons = (_slotPrefab.GetComponent<RectTransform>().sizeDelta.x +
                                     GetComponent<HorizontalLayoutGroup>()
                                     .spacing);
        _canvasesWithLockableInput[0] = GetComponent<CanvasGroup>();
        _canvasesWithLockableInput[1] = _rightButton.GetComponent<CanvasGroup>();
        _canvasesWithLockableInput[2] = _leftButton.GetComponent<CanvasGroup>();

        IsInitialized = true;
    }
    
    /// <summary>
    /// Resets only the list and the scroll index; the masks and the strip's localPosition are left
    /// as they are.
    /// </summary>
    public void Load()
    {
        _inventoryList = new List<GameObject>();
        SetCurrentInventoryName();
        _leftItemIndex = 0;

        IsLoaded = true;
    }

    public void Unload()
    {
        IsLoaded = false;
    }
    
    
    /// <summary>
    /// Runs Initialize and then Load through the interface, so Instance and the cached values exist
    /// from Awake on.
    /// </summary>
    private void Awake()
    {
        ((IGameSystem)this).Initialize();
        ((IGameSystem)this).Load();
    }

    private void SetCurrentInventoryName()
    {
        // Restores the last active inventory name. On first run it falls back to the first
        // InventoriesNames member (an empty string if the enum has none) and saves that at once.
        if (SaverAdapter.HasKey("current_inventory_name"))
            _currentInventoryName = SaverAdapter.GetString("current_inventory_name");
        else
        {
            var inventoryNames = Enum.GetValues(typeof(InventoriesNames));
            _currentInventoryName = inventoryNames.Length > 0 ? inventoryNames.GetValue(0).ToString() : string.Empty;
            SaverAdapter.SetString("current_inventory_name", _currentInventoryName);
            SaverAdapter.Save();
        }
    }

    public void ChangeCurrentInventoryName(string newInventoryName)
    {
        // The event fires before the equality check, so listeners are notified even when nothing
        // changes.
        OnInventoryChange?.Invoke(_currentInventoryName, newInventoryName);
        if (_currentInventoryName == newInventoryName)
            return;

        _currentInventoryName = newInventoryName;
        SaverAdapter.SetString("current_inventory_name", _currentInventoryName);
        SaverAdapter.Save();

        // List entries are icons, so their parent slots are destroyed to remove each whole cell.
        foreach (GameObject item in _inventoryList)
            Destroy(item.transform.parent.gameObject);

        _inventoryList.Clear();
        // Complex-item zones are deleted before reloading, so the loader starts with an empty list
        // and no zones.
        InvZonesInstancesController.Instance.DeleteAllZones();
        InventoryLoader.Instance.LoadInventory(_currentInventoryName, false);
    }

    public GameObject AddItemToInventory(InventoryObjectData itemData, bool isLoadingMode = false,
        bool updatePlus = true, bool isScrollNeeded = true)
    {
        // InstantiatePrefab returns the icon, not the slot; naming the icon after the data asset
        // makes FindObjectInInventory and the AllItemNames lookup below work.
        var itemObject = InstantiatePrefab(itemData, isLoadingMode);
        itemObject.name = itemData.name;
        var iconController = itemObject.GetComponent<IconControllerBase>();
        iconController.Init();
        iconController.PopupName = itemData.name;

        if (itemData.Type == INVENTORYITEMTYPE.SIMPLE)
        {
            // Simple items get a new Sprite built from the data sprite's texture, rect and pivot
            // rather than the asset sprite itself.
            Sprite sp = (itemData as DefaultInventoryObjectData).ItemSprite;
            itemObject.GetComponent<Image>().sprite = Sprite.Create(sp.texture, sp.rect, sp.pivot);
        }

        _inventoryList.Add(itemObject);

        // Marks the item in its 32-item word of the current inventory and saves that word
        // immediately.
        var index = _allItemNames.IndexOf(itemObject.name);
        _storedItemsMask[(index / 32)] =
            BitOperations.Add(_storedItemsMask[(index / 32)], Bits.GetBit(index % 32));
        SaverAdapter.SetInt(_currentInventoryName + "_Inventory_" + (index / 32).ToString(),
            _storedItemsMask[index / 32]);
        SaverAdapter.Save();

        // Once the strip overflows, loading mode only enables the right arrow and does not move
        // the strip; otherwise the view jumps so that the new last item is the rightmost visible
        // one. Example: 6 visible, 8 items and left index 0 give offset 2, so the left index
        // becomes 2 and the strip scrolls two steps toward negative x.
        if (_inventoryList.Count > _maxVisibleNumberOfSlots)
        {
            if (isLoadingMode)
                _rightButton.interactable = true;
            else if (isScrollNeeded)
            {
                var offset = _inventoryList.Count - _maxVisibleNumberOfSlots - _leftItemIndex;
                _leftItemIndex += offset;
                Scrollperformer(-1, offset);
            }
        }

        // Plus markers are skipped for complex items and whenever the PLUSITEMS game-mode option
        // is off.
        if (updatePlus && itemData.Type != INVENTORYITEMTYPE.COMPLEX &&
            Settings.Instance.BoolGamemodeOptions[BOOLOPTIONS.PLUSITEMS])
            SetPlusActive(itemObject);

        OnAddToInventory?.Invoke(itemObject.name);

        return itemObject;
    }

    /// <summary>
    /// Picks the slot prefab by item type; any type other than SIMPLE or COMPLEX takes the multi
    /// branch and is cast to DefaultMultiInventoryObjectData. Every branch returns the slot's first
    /// child as the icon.
    /// </summary>
    private GameObject InstantiatePrefab(InventoryObjectData itemData, bool isLoadingMode)
    {
        GameObject slot;
        GameObject iconObject;
        if (itemData.Type == INVENTORYITEMTYPE.SIMPLE)
        {
            slot = Instantiate(_slotPrefab);
            iconObject = slot.transform.GetChild(0).gameObject;

            var iconController = iconObject.GetComponent<IconController>();
            iconController.NumberOfUses = (itemData as DefaultInventoryObjectData).NumberOfUses;
            iconController.DropBbt = (itemData as DefaultInventoryObjectData).DropBbt;
        }
        else if (itemData.Type == INVENTORYITEMTYPE.COMPLEX)
        {
            slot = Instantiate(_complexSlotPrefab);
            iconObject = slot.transform.GetChild(0).gameObject;
            var complexIconController = iconObject.GetComponent<ComplexIconController>();
            complexIconController.Icons = (itemData as DefaultComplexInventoryObjectData).Icons;
            CreateComplexIcons(iconObject, complexIconController.Icons);
            // In loading mode the zone is left to the caller; for example, AddItemFromCheckpoint
            // creates it with a completion callback.
            if (!isLoadingMode)
                InvZonesInstancesController.Instance.CreateNewInvZone(complexIconController, itemData.name);
        }
        else
        {
            slot = Instantiate(_multiSlotPrefab);
            iconObject = slot.transform.GetChild(0).gameObject;

            var multiIconController = iconObject.GetComponent<MultiIconController>();
            multiIconController.Icons = (itemData as DefaultMultiInventoryObjectData).Icons;
            multiIconController.NumberOfUses = (itemData as DefaultMultiInventoryObjectData).NumberOfUses;
            multiIconController.DropBbt = (itemData as DefaultMultiInventoryObjectData).DropBbt;
            CreateMultiIcons(iconObject, multiIconController.Icons);
        }

        // Passing false for worldPositionStays keeps the prefab's local layout values under the
        // strip.
        slot.transform.SetParent(transform, false);
        slot.name = itemData.name + "_slot";

        return iconObject;
    }

    /// <summary>
    /// Adds one state image per sprite under the icon's first child and then switches on only the
    /// first state; icons must be non-empty, since child 0 is read afterwards.
    /// </summary>
    private void CreateComplexIcons(GameObject obj, List<Sprite> icons)
    {
        var child = obj.transform.GetChild(0);
        foreach (var icon in icons)
            Instantiate(_complexIconStatePrefab, child).GetComponent<Image>().sprite = icon;

        child.GetChild(0).gameObject.SetActive(true);
    }

    /// <summary>
    /// Same layout as complex icons, but nothing is switched on here; AddAndScaleItem activates the
    /// parts one by one as the counter advances.
    /// </summary>
    private void CreateMultiIcons(GameObject obj, List<Sprite> icons)
    {
        var child = obj.transform.GetChild(0);
        foreach (var icon in icons)
            Instantiate(_complexIconStatePrefab, child).GetComponent<Image>().sprite = icon;
    }

    /// <summary>
    /// Removes an item by its data name. The list entry goes at once while DeleteCoroutine animates
    /// and destroys the slot, so the coroutine's own later Remove finds nothing.
    /// </summary>
    public void DeleteItemFromInventory(InventoryObjectData itemData)
    {
        var toDelete = _inventoryList.Find((GameObject x) => x.name == itemData.name);
        if (toDelete != null)
        {
            if (itemData is DefaultComplexInventoryObjectData)
                InvZonesInstancesController.Instance.DeleteInvZone(itemData.name);
            StartCoroutine(DeleteCoroutine(toDelete));
            _inventoryList.Remove(toDelete);

            SaveInvDeletion(itemData.name, _currentInventoryName);

            CheckButtonsActivity();

            // If the view now shows an empty cell at the right while enough items remain to fill
            // it, the strip shifts back one step. Example: 6 visible, 8 items, left index 2; after
            // the deletion 7 - 2 = 5 < 6, so the left index becomes 1 and the strip scrolls one
            // step right. ScrollCoroutine runs CheckButtonsActivity again with the new index.
            if (_inventoryList.Count > _maxVisibleNumberOfSlots - 1 &&
                _inventoryList.Count - _leftItemIndex < _maxVisibleNumberOfSlots)
            {
                _leftItemIndex--;
                Scrollperformer(1, 1);
            }
        }
    }

    /// <summary>
    /// Removes an item by its icon object; zone deletion is requested by the icon's name whatever
    /// the item's type.
    /// </summary>
    public void DeleteItemFromInventory(GameObject toDelete, OnDropEvent drop = null)
    {
        if (_inventoryList.Exists((GameObject x) => x == toDelete))
        {
            InvZonesInstancesController.Instance.DeleteInvZone(toDelete.name);
            var name = toDelete.name;
            StartCoroutine(DeleteCoroutine(toDelete));
            _inventoryList.Remove(toDelete);

            // With a drop event, the saved deletion waits for OnDropSuccess. The inventory name is
            // captured now, so the bit is cleared in the inventory the item came from even if the
            // inventory is switched in the meantime.
            if (drop != null)
            {
                var inventoryName = _currentInventoryName;
                drop.OnDropSuccess += () => SaveInvDeletion(name, inventoryName);
            }
            else
                SaveInvDeletion(name, _currentInventoryName);

            CheckButtonsActivity();
            if (_inventoryList.Count > _maxVisibleNumberOfSlots - 1 &&
                _inventoryList.Count - _leftItemIndex < _maxVisibleNumberOfSlots)
            {
                _leftItemIndex--;
                Scrollperformer(1, 1);
            }
        }
    }

    /// <summary>
    /// For the current inventory, the in-memory word is updated and saved. For another inventory,
    /// the stored word (0 if absent) is read, changed and written back. In both cases any saved
    /// multi-part progress key for the item is removed.
    /// </summary>
    private void SaveInvDeletion(string itemDataName, string inventoryName)
    {
        var index = _allItemNames.IndexOf(itemDataName);
        if (inventoryName == _currentInventoryName)
        {
            _storedItemsMask[index / 32] =
                BitOperations.Remove(_storedItemsMask[index / 32], Bits.GetBit(index % 32));
            SaverAdapter.SetInt(inventoryName + "_Inventory_" + (index / 32).ToString(),
                _storedItemsMask[index / 32]);
        }
        else
        {
            int mask = 0;
            if (SaverAdapter.HasKey(inventoryName + "_Inventory_" + (index / 32).ToString()))
                mask = SaverAdapter.GetInt(inventoryName + "_Inventory_" + (index / 32).ToString(), 0);
            mask = BitOperations.Remove(mask, Bits.GetBit(index % 32));
            SaverAdapter.SetInt(inventoryName + "_Inventory_" + (index / 32).ToString(), mask);
        }

        if (SaverAdapter.HasKey(inventoryName + "_MultiInventory_" + index.ToString()))
            SaverAdapter.DeleteKey(inventoryName + "_MultiInventory_" + index.ToString());

        SaverAdapter.Save();
    }

    /// <summary>
    /// Hides the slot and then shrinks its width by 300 units per second until it is 25 or less
    /// before destroying it; a 100-wide slot takes about 0.25 s. The (bool) check ends the loop if
    /// the slot was destroyed elsewhere in the meantime.
    /// </summary>
    private IEnumerator DeleteCoroutine(GameObject toDelete)
    {
        LockInventory(true);
        GameObject slot = toDelete.transform.parent.gameObject;
        slot.GetComponent<CanvasGroup>().alpha = 0;
        Vector2 sizeChange = new Vector2(300f, 0f);
        RectTransform rt = slot.GetComponent<RectTransform>();

        while ((bool) rt && rt.sizeDelta.x > 25)
        {
            rt.sizeDelta -= sizeChange * Time.deltaTime;
            yield return null;
        }

        _inventoryList.Remove(toDelete);
        Destroy(slot);

        LockInventory(false);
    }

    public void EmptyInventory()
    {
        // Iterates backwards because each delete removes its entry from _inventoryList.
        for (int i = _inventoryList.Count - 1; i > -1; i--)
            DeleteItemFromInventory(_inventoryList[i]);
    }

    /// <summary>
    /// Adds the item only if no icon with its name exists; otherwise the existing icon is reused.
    /// Multi items then switch on parts from Counter onward, either one part or all remaining, and
    /// each part's bit is saved before the counter moves. Example: 3 icons with counter 1 and a
    /// full add activates parts 1 and 2.
    /// </summary>
    public GameObject AddAndScaleItem(InventoryObjectData itemData, bool toAddOnlyPartIfMulti = false,
        bool isLoadingMode = false, bool isScrollNeeded = true)
    {
        var item = FindObjectInInventory(itemData.name);
        if (item == null)
        {
            item = AddItemToInventory(itemData, isLoadingMode, true, isScrollNeeded);
            item.transform.parent.localScale = new Vector3(1f, 1f, 1f);
        }

        if (itemData.Type == INVENTORYITEMTYPE.MULTI)
        {
            var iconController = item.GetComponent<MultiIconController>();
            var child = item.transform.GetChild(0).gameObject;
            int partsToAdd = toAddOnlyPartIfMulti ? 1 : iconController.Icons.Count;
            for (int i = 0; i < partsToAdd && iconController.Counter < iconController.Icons.Count; i++)
            {
                child.transform.GetChild(iconController.Counter).gameObject.SetActive(true);
                SaveMultiItemState(item.name, iconController.Counter);
                iconController.IncrementCounter();
            }
        }

        return item;
    }

    /// <summary>
    /// Adds in loading mode and adds only one multi part. Complex items get their zone here because
    /// InstantiatePrefab skips it in loading mode; for them onComplete goes to the zone controller,
    /// and for other types it runs at once.
    /// </summary>
    public void AddItemFromCheckpoint(InventoryObjectData invData, Action onComplete = null)
    {
        var item = AddAndScaleItem(invData, true, true);
        if (invData.Type == INVENTORYITEMTYPE.COMPLEX)
            InvZonesInstancesController.Instance.CreateNewInvZone(item.GetComponent<ComplexIconController>(),
                invData.name, onComplete);
        else
            onComplete?.Invoke();
    }

    /// <summary>
    /// Incomplete multi items are skipped; other icons have no MultiIconController, so the missing
    /// component passes this check.
    /// </summary>
    public void SetPlusActive(GameObject objToCheck)
    {
        var iconController = objToCheck.GetComponent<MultiIconController>();
        if (iconController && !iconController.IsMultiItemComplete()) return;

        if (InvZonesInstancesController.Instance != null)
            InvZonesInstancesController.Instance.CheckItemToUseAndUpdatePlus(objToCheck.name);
    }


    /// <summary>
    /// Reads the saved word for the item, passing the in-memory word as the second argument, and
    /// tests the item's bit position i % 32.
    /// </summary>
    public bool IsItemInInventorySave(string name)
    {
        var index = _allItemNames.IndexOf(name);
        int mask = SaverAdapter.GetInt(_currentInventoryName + "_Inventory_" + (index / 32).ToString(),
            _storedItemsMask[index / 32]);
        return BitOperations.Contains(mask, Bits.GetBit(index % 32));
    }

    public GameObject FindObjectInInventory(string name)
    {
        foreach (var obj in _inventoryList)
        {
            if (obj.name == name)
                return obj;
        }

        return null;
    }

    /// <summary>
    /// Only the first icon with a matching name is considered, and an incomplete multi item ends
    /// the search with null.
    /// </summary>
    public GameObject FindCompleteObjectInInventory(string name)
    {
        foreach (var obj in _inventoryList)
        {
            if (obj.name == name)
            {
                var multiIconController = obj.GetComponent<MultiIconController>();
                if (multiIconController && !multiIconController.IsMultiItemComplete()) break;
                return obj;
            }
        }

        return null;
    }

    /// <summary>
    /// Checks the saved multi-part bits in the current inventory only; returns false when nothing
    /// was saved for the item.
    /// </summary>
    public bool IsMultiInvIconIndexInInventory(string invName, int iconIndex)
    {
        int objIndex = _allItemNames.IndexOf(invName);
        if (SaverAdapter.HasKey(_currentInventoryName + "_MultiInventory_" + objIndex.ToString()))
        {
            int mask = SaverAdapter.GetInt(_currentInventoryName + "_MultiInventory_" + objIndex.ToString());
            if (BitOperations.Contains(mask, Bits.GetBit(iconIndex)))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Direction +1 moves the strip toward positive x and shows earlier items, so the left index
    /// drops by one; -1 does the opposite.
    /// </summary>
    public void ScrollController(int direction)
    {
        LockInventory(true);
        _leftItemIndex -= direction;
        Scrollperformer(direction, 1);
    }

    /// <summary>
    /// Scrolls just far enough to bring obj into view and then runs callBack. Example: left index
    /// 2, 6 visible, rightmost index 7, obj at 9 gives offset 2, so the left index becomes 4 and
    /// the strip scrolls two steps toward negative x. If obj is already visible, callBack runs at
    /// once and input is unlocked.
    /// </summary>
    public void ScrollForHint(GameObject obj, Action callBack = null)
    {
        LockInventory(true);
        var index = _inventoryList.IndexOf(obj);
        var rightIndex = _leftItemIndex + _maxVisibleNumberOfSlots - 1;
        if (index < _leftItemIndex)
        {
            var offset = _leftItemIndex - index;
            _leftItemIndex = index;
            Scrollperformer(1, offset, callBack);
        }
        else if (index > rightIndex)
        {
            var offset = index - rightIndex;
            _leftItemIndex += offset;
            Scrollperformer(-1, offset, callBack);
        }
        else
        {
            callBack?.Invoke();
            LockInventory(false);
        }
    }

    /// <summary>
    /// Returns the first complex icon whose controller reports it is currently a gate, or null if
    /// there is none.
    /// </summary>
    public GameObject IsThereAnyComplexInvWithGate()
    {
        foreach (GameObject obj in _inventoryList)
        {
            var controller = obj.GetComponent<ComplexIconController>();
            if (controller && controller.IsItCurrentlyGate())
                return obj;
        }

        return null;
    }

    /// <summary>
    /// Turning off blocksRaycasts on the three cached groups stops clicks and drags on the strip
    /// and on both arrows.
    /// </summary>
    private void LockInventory(bool state)
    {
        foreach (var canvas in _canvasesWithLockableInput)
            canvas.blocksRaycasts = !state;
    }

    /// <summary>
    /// Moves the strip count steps; callers update _leftItemIndex themselves beforehand.
    /// </summary>
    public void Scrollperformer(int direction, int count, Action callBack = null)
    {
        LockInventory(true);
        StartCoroutine(ScrollCoroutine(direction, count, callBack));
    }

    /// <summary>
    /// The left arrow is active while items are hidden on the left; the right arrow is active while
    /// more than the visible count remain from the left index, so 8 items with left index 2 leave
    /// it off.
    /// </summary>
    private void CheckButtonsActivity()
    {
        _leftButton.interactable = _leftItemIndex > 0;
        _rightButton.interactable = _inventoryList.Count - _leftItemIndex > _maxVisibleNumberOfSlots;
    }

    private IEnumerator ScrollCoroutine(int direction, int count, Action callBack = null)
    {
        // Queued scrolls wait here, so each destination is computed from where the previous scroll
        // ended.
        while (_isScrolling)
        {
            yield return null;
        }

        _isScrolling = true;
        CheckButtonsActivity();
        // Example: with a step of 120, direction -1 and count 2, the strip moves 240 units toward
        // negative x at 500 units per second and snaps to the target once within 1 unit.
        Vector2 destination =
            transform.localPosition + new Vector3(_distanceBetweenIcons * direction * count, 0, 0);
        while (Mathf.Abs(transform.localPosition.x - destination.x) > 1f)
        {
            transform.localPosition =
                Vector2.MoveTowards(transform.localPosition, destination, 500f * Time.deltaTime);
            yield return null;
        }

        transform.localPosition = destination;
        // Clearing _isScrolling lets the next waiting scroll start on its following frame.
        LockInventory(false);
        _isScrolling = false;
        callBack?.Invoke();
    }

    /// <summary>
    /// Stores which child states of a complex item are set, per inventory and item index; when
    /// nothing is saved yet, the mask starts from 1 rather than 0.
    /// </summary>
    public void SaveComplexItemState(string item, int childIndex, bool isAdding)
    {
        var index = _allItemNames.IndexOf(item);
        int mask = 1;
        if (SaverAdapter.HasKey(_currentInventoryName + "_ComplexInventory_" + index.ToString()))
            mask = SaverAdapter.GetInt(_currentInventoryName + "_ComplexInventory_" + index.ToString());
        if (isAdding)
            mask = BitOperations.Add(mask, Bits.GetBit(childIndex));
        else
            mask = BitOperations.Remove(mask, Bits.GetBit(childIndex));

        SaverAdapter.SetInt(_currentInventoryName + "_ComplexInventory_" + index.ToString(), mask);
        SaverAdapter.Save();
    }

    /// <summary>
    /// Only ever adds bits; SaveInvDeletion removes the whole key when the item leaves the
    /// inventory.
    /// </summary>
    public void SaveMultiItemState(string item, int childIndex)
    {
        var index = _allItemNames.IndexOf(item);
        int mask = 0;
        if (SaverAdapter.HasKey(_currentInventoryName + "_MultiInventory_" + index.ToString()))
            mask = SaverAdapter.GetInt(_currentInventoryName + "_MultiInventory_" + index.ToString());

        mask = BitOperations.Add(mask, Bits.GetBit(childIndex));
        SaverAdapter.SetInt(_currentInventoryName + "_MultiInventory_" + index.ToString(), mask);
        SaverAdapter.Save();
    }

    /// <summary>
    /// Puts invObjectReplacer in the old item's place. AddAndScaleItem appends a new icon unless
    /// the replacer is already present, and in that case the old entry is simply removed.
    /// </summary>
    public void ReplaceInvItem(InventoryObjectData invObjectToReplace, InventoryObjectData invObjectReplacer,
        int newSiblingIndex = -1)
    {
        int indexToReplace = _inventoryList.FindIndex((GameObject o) => o.name == invObjectToReplace.name);
        if (indexToReplace == -1)
        {
            Debug.LogWarning(invObjectToReplace.name + " not found in inventory for replacement.");
            return;
        }

        if (invObjectToReplace is DefaultComplexInventoryObjectData)
            InvZonesInstancesController.Instance.DeleteInvZone(invObjectToReplace.name);

        GameObject replacer, objToDestroy;
        objToDestroy = _inventoryList[indexToReplace].transform.parent.gameObject;
        int countBeforeAdd = _inventoryList.Count;
        // The replacer is added without scrolling; Unity carries out the Destroy of the old slot
        // at the end of the frame.
        replacer = AddAndScaleItem(invObjectReplacer, false, false, false);
        Destroy(objToDestroy);
        // A grown list means a fresh icon was appended. Its slot moves to the old sibling position
        // (or to newSiblingIndex), it takes the old list index, and the duplicate reference at the
        // end of the list is dropped.
        if (_inventoryList.Count > countBeforeAdd)
        {
            replacer.transform.parent.SetSiblingIndex(newSiblingIndex == -1 ? indexToReplace : newSiblingIndex);

            _inventoryList[indexToReplace] = replacer;
            _inventoryList.RemoveAt(_inventoryList.Count - 1);
        }
        else
            _inventoryList.RemoveAt(indexToReplace);
        // AddItemToInventory already saved the replacer's bit, so only the old item's bit and
        // multi key are cleared here.
        SaveInvDeletion(invObjectToReplace.name, _currentInventoryName);
        CheckButtonsActivity();
    }

    /// <summary>
    /// Clearing Instance makes later Inventory.Instance checks in other components, such as the
    /// highlighter, see null.
    /// </summary>
    private void OnDestroy()
    {
        Instance = null;
        ((IGameSystem)this).Unload();
    }
}
