/*
 * Only stores an Addressables prefab reference set in the inspector; nothing here loads it.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

public sealed class DebugConsoleSpawner : MonoBehaviour
{
	[SerializeField] private AssetReferenceGameObject _debugLogManager;
}
