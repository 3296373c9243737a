/*
 * Deactivates its own GameObject on enable when the current edition is in the hide list.
 */
using System.Collections.Generic;
using UnityEngine;

public class EditionDependency : MonoBehaviour
{
    [SerializeField] private List<EditionType> _editionTypesToHideIn;

    private void OnEnable()
    {
        if (_editionTypesToHideIn.IndexOf(EditionManager.Instance.CurrentEdition) != -1)
            gameObject.SetActive(false);
    }
}
