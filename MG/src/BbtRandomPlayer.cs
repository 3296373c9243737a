/*
 * Shows a bbt picked at random from a serialized list of keys.
 */
using UnityEngine;

public class BbtRandomPlayer : MonoBehaviour
{
    [SerializeField] private string[] _bbtKeys;

    public void PlayRandomBbt()
    {
        // Integer Random.Range excludes its upper bound, so any index from 0 to Length - 1 can be
        // picked.
        InterfaceController.Instance.ShowBbtRequest(_bbtKeys[Random.Range(0, _bbtKeys.Length)], null);
    }
}
