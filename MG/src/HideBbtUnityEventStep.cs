/*
 * Hides whichever bbt is currently shown, as a parameterless method that a UnityEvent can call.
 */
using UnityEngine;

public class HideBbtUnityEventStep : MonoBehaviour
{
    public void HideActiveBbt()
    {
        InterfaceController.Instance.HideBbt();
    }
}
