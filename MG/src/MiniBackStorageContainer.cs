/*
 * Asset holding the name-to-sprite dictionary that MiniBackStorage reads.
 */
using UnityEngine;

public class MiniBackStorageContainer : ScriptableObject
{
    [SerializeField] private MiniBackStorageDictionary _minibacks;

    public MiniBackStorageDictionary Minibacks
    {
        get { return _minibacks; }
        set { _minibacks = value; }
    }
}
