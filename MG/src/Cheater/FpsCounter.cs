/*
 * Empty component type, referenced by the controller's serialized field.
 */
using UnityEngine;

namespace Cheater
{
    public class FpsCounter : MonoBehaviour
    {
    }
}
