/*
 * On Start, sets this object active or inactive according to _setState, but only when running on
 * _setPlatform; on other platforms it is left unchanged.
 */
using DG.Tweening;
using UnityEngine;

public class PlatformDependentObjectState : MonoBehaviour
{
    #region INSPECTOR FIELDS

    [SerializeField] private RuntimePlatform _setPlatform;
    [SerializeField] private bool _setState;

    #endregion


    #region AWAKE/DESTROY METHODS

    private void Start()
    {
        if (Application.platform == _setPlatform)
            gameObject.SetActive(_setState);
    }

    #endregion
}
