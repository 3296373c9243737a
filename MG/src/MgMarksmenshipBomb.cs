/*
 * Shows a bomb as full or empty by enabling one of two child objects and disabling the other.
 */
using UnityEngine;

public class MgMarksmenshipBomb : MonoBehaviour
{
    [SerializeField] private GameObject _fullBomb;
    [SerializeField] private GameObject _emptyBomb;

    public void Reset()
    {
        _fullBomb.SetActive(true);
        _emptyBomb.SetActive(false);
    }

    public void SetEmpty()
    {
        _fullBomb.SetActive(false);
        _emptyBomb.SetActive(true);
    }
}
