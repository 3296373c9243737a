/*
 * Restores the saved inventory at startup. Awake registers one persistent instance and, if that
 * succeeds, loads the current inventory. LoadInventory reads one saved int per 32 database items
 * as a bit mask and hands the mask and all item names to Inventory. It then re-adds every set item
 * and restores the icon states of complex and multi items. Returning to the main menu clears the
 * instance and destroys the object.
 */
using System.Collections.Generic;
using UnityEngine;
using GameSystems;

namespace InventorySaveSystem
{
    public class InventoryLoader : MonoBehaviour, IGameSystem
    {
        public static InventoryLoader Instance;
        [SerializeField] private InventoryDatabase _database = null;
        
        public InventoryDatabase Database => _database;

        public bool IsInitialized { get; private set; }
        public bool IsLoaded { get; private set; }

        private void Awake()
        {
            Initialize();
            // A destroyed duplicate never sets IsInitialized, so it never loads.
            if (IsInitialized)
                Load();
        }

        public void Initialize()
        {
            // If an instance already exists, this duplicate is destroyed and does not register
            // itself.
            if (Instance != null)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(gameObject);
            Settings.Instance.OnGoToMainMenu += StopAndDestroy;
            IsInitialized = true;
        }

        public void Load()
        {
            LoadInventory(Inventory.Instance.CurrentInventoryName);
            IsLoaded = true;
        }

        public void Unload()
        {
            IsLoaded = false;
        }

        public void LoadInventory(string inventoryName, bool isInLoadMode = true)
        {
            // One int covers 32 items, plus one extra; for example, 70 items give 70 / 32 + 1 = 3
            // ints.
            var length = _database.Items.Count / 32 + 1;

            //if expedition mode
            if (!PlayerInfo.Instance.IsStoryMode) return;

            //get all names
            List<string> itemNames = new List<string>();
            int[] bitMask = new int[length];
            for (int i = 0; i < length; i++)
            {
                string saveKey = inventoryName + "_Inventory_" + i;
                // Keys missing from the save leave their int at 0, so those items count as not
                // stored.
                if (SaverAdapter.HasKey(saveKey))
                    bitMask[i] = SaverAdapter.GetInt(inventoryName + "_Inventory_" + i, 0);
            }
            foreach (InventoryObjectData objData in _database.Items)
            {
                if (objData != null)
                    itemNames.Add(objData.name);
                else
                {
                    // An empty name keeps the name list aligned with database indices when an
                    // entry is null.
                    itemNames.Add("");
                    Debug.LogWarning("InventoryLoader: Item lost");
                }

            }

            //set names to inventory
            Inventory.Instance.StoredItemsMask = bitMask;
            Inventory.Instance.AllItemNames = itemNames;
            //load objects
            for (int i = _database.Items.Count - 1; i > -1; i--)
            {
                // Item i lives at bit i % 32 of int i / 32; for example, item 40 is bit 8 of
                // bitMask[1]. Items are walked from last to first.
                if (BitOperations.Contains(bitMask[i / 32], Bits.GetBit(i % 32)))
                {
                    var newItem = Inventory.Instance.AddItemToInventory(_database.Items[i], isInLoadMode, false, true);
                    newItem.transform.parent.localScale = new Vector3(1f, 1f, 1f);
                    //mark complex items
                    if (_database.Items[i].Type == INVENTORYITEMTYPE.COMPLEX)
                    {
                        string saveKey = inventoryName + "_ComplexInventory_" + i;
                        if (SaverAdapter.HasKey(saveKey))
                        {
                            int bitMaskComplex = 1;

                            if (SaverAdapter.HasKey(inventoryName + "_ComplexInventory_" + i))
                                bitMaskComplex = SaverAdapter.GetInt(inventoryName + "_ComplexInventory_" + i, 0);

                            int count = newItem.GetComponent<ComplexIconController>().Icons.Count;
                            GameObject icContainer = newItem.transform.GetChild(0).gameObject;
                            for (int j = 0; j < count; j++)
                            {
                                // Bit j of the saved value shows or hides child j of the item's
                                // first child, one child per icon. Without a saved key, this block
                                // is skipped.
                                icContainer.transform.GetChild(j).gameObject.SetActive(BitOperations.Contains(bitMaskComplex, Bits.GetBit(j)));
                            }
                        }
                    }
                    if (_database.Items[i].Type == INVENTORYITEMTYPE.MULTI)
                    {
                        if (SaverAdapter.HasKey(inventoryName + "_MultiInventory_" + i))
                        {
                            int bitMaskMulti = SaverAdapter.GetInt(inventoryName + "_MultiInventory_" + i, 0);

                            int count = newItem.GetComponent<MultiIconController>().Icons.Count;
                            GameObject icContainer = newItem.transform.GetChild(0).gameObject;
                            for (int j = 0; j < count; j++)
                            {
                                var container = icContainer.transform.GetChild(j).gameObject;
                                container.SetActive(BitOperations.Contains(bitMaskMulti, Bits.GetBit(j)));
                                // The counter is raised once for each icon restored as active.
                                if (container.activeSelf)
                                {
                                    newItem.GetComponent<MultiIconController>().IncrementCounter();
                                }
                                
                            }                              
                        }                    
                    }
                }
            }          
        }

        /// <summary>
        /// Clearing Instance lets a later loader pass Initialize's duplicate check.
        /// </summary>
        private void StopAndDestroy()
        {
            Instance = null;
            Settings.Instance.OnGoToMainMenu -= StopAndDestroy;
            Destroy(gameObject);
        }
    }
}
