/*
 * An editor-created asset that lists the tutorial prefabs, whose order fixes each tutorial's saved
 * read bit. It also holds the arrow and mask prefabs that are cloned once for every tutorial
 * target.
 */
using System.Collections.Generic;

using UnityEngine;


[CreateAssetMenu(fileName = "TutorialContainer", menuName = "Custom/TutorialContainer", order = 0)]
public class TutorialContainer : ScriptableObject
{
    [SerializeField] private List<GameObject> _data;
    [SerializeField] private GameObject _arrow;
    [SerializeField] private GameObject _mask;

    public List<GameObject> Data { get => _data; private set => _data = value; }
    public GameObject Arrow { get => _arrow; private set => _arrow = value; }
    public GameObject Mask { get => _mask; private set => _mask = value; }
}
