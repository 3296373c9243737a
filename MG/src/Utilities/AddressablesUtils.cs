/*
 * Resolves every Addressables resource location tagged with a label, blocking the caller until
 * loading finishes, then releases the operation handle and returns the resolved list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;


namespace Utilities
{
public static class AddressablesUtils
{
  public static IList<IResourceLocation> FindResourceLocationsByLabel(string label)
  {
    var handle = Addressables.LoadResourceLocationsAsync(label);

    var result = handle.WaitForCompletion();
    Addressables.Release(handle);

    return result;
  }
}
}
