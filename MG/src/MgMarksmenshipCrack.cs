/*
 * Hides its target while the crack is active and shows the target again when the crack is
 * disabled, if the target still exists.
 */
using UnityEngine;

public class MgMarksmenshipCrack : MonoBehaviour
{
    [SerializeField] private MgMarksmenshipTarget _crackTarget;

    private void OnEnable()
    {
        _crackTarget.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        if (_crackTarget != null)
        {
            _crackTarget.gameObject.SetActive(true);
        }
    }
}
