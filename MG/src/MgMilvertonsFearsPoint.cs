/*
 * Marks a drop target whose flag lets the stage's closest-point search skip it.
 */
using UnityEngine;

public class MgMilvertonsFearsPoint : MonoBehaviour
{
    [SerializeField] private bool _isSelectable = true;

    public bool IsSelectable => _isSelectable;
}
