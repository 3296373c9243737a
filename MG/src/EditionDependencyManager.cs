/*
 * On enable, it checks whether the current edition is in the list. If so, it deactivates each hide
 * object and activates each show object. In other editions nothing changes. Null entries are
 * logged and skipped.
 */
using System.Collections.Generic;
using UnityEngine;

public class EditionDependencyManager : MonoBehaviour
{
    [SerializeField] private List<EditionType> _editionTypesToHideIn;
    [SerializeField] private List<GameObject> _hideObjects;
    [SerializeField] private List<GameObject> _showObjects;

    private void OnEnable()
    {
        foreach (var o in _hideObjects)
        {
            if(o == null)
            {
                Log.Warning(Log.LogType.All, $"HideObject: {o} is null.", this);
            }
            else
            {
                // Both loops use the same edition list, so hiding and showing always happen
                // together.
                if (_editionTypesToHideIn.IndexOf(EditionManager.Instance.CurrentEdition) != -1)
                    o.SetActive(false);
            }
        }
        
        foreach (var o in _showObjects)
        {
            if(o == null)
            {
                Log.Warning(Log.LogType.All, $"HideObject: {o} is null.", this);
            }
            else
            {
                if (_editionTypesToHideIn.IndexOf(EditionManager.Instance.CurrentEdition) != -1)
                    o.SetActive(true);
            }   
        }
    }
}
