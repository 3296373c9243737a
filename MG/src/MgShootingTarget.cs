/*
 * Tags a target collider with a colour that the aim reads on overlap.
 */
using UnityEngine;

public enum TargetType
{
    yellow,
    green
}

public class MgShootingTarget : MonoBehaviour
{
    [SerializeField] public TargetType type;
}
