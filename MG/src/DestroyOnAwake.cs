/*
 * Destroys the GameObject this component is attached to as soon as its Awake runs.
 */
using UnityEngine;
public class DestroyOnAwake : MonoBehaviour
{
    private void Awake()
    {
        Destroy(gameObject);
    }
}
