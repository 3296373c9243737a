/*
 * Keeps one persistent holder of a ScriptableObject container that maps location names to sprites,
 * and looks sprites up by name, warning when a name is missing or maps to null.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class MiniBackStorageDictionary : UnitySerializedDictionary<string, Sprite>
{
    /// <summary>
    /// Both constructors start with empty key and value lists; the second reserves room for size
    /// entries.
    /// </summary>
    public MiniBackStorageDictionary()
    {
        keyData = new List<string>();
        valueData = new List<Sprite>();
    }

    public MiniBackStorageDictionary(int size)
    {
        keyData = new List<string>(size);
        valueData = new List<Sprite>(size);
    }
}

public class MiniBackStorage : MonoBehaviour
{
    public static MiniBackStorage Instance;

    [SerializeField] private MiniBackStorageContainer _container;
    
    private void Start()
    {
        // The first instance survives scene loads, and later copies destroy their GameObject;
        // Instance is only set once Start has run.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public Sprite GetMiniBackImage(string name)
    {
        // Returns null both when the name is absent and when it maps to null, with a different
        // warning for each.
        if (_container.Minibacks.ContainsKey(name))
        {
            if (_container.Minibacks[name] != null)
            {
                return _container.Minibacks[name];
            }
            Debug.LogWarning($"Location {name} exists in MiniBackStorage, but value is null");
            return null;
        }
        Debug.LogWarning($"Location {name} does not exist, check location name.");
        return null;
    }
}
