/*
 * Exposes an inspector-assigned list of default tutorial GameObjects, with a static Instance field
 * for global access that nothing here assigns.
 */
using System.Collections.Generic;
using UnityEngine;

public class DefaultTutorialCanvas : MonoBehaviour
{
    public static DefaultTutorialCanvas Instance;

    [SerializeField] private List<GameObject> _defaultTutorials;

    public List<GameObject> DefaultTutorials
    {
        get => _defaultTutorials;
        private set => _defaultTutorials = value;
    }
}
