/*
 * Records which grid column a spawned block currently occupies.
 */
using UnityEngine;

public class MgReleaseBlock : MonoBehaviour
{
    [field: SerializeField] public int X { get; set; }
}
