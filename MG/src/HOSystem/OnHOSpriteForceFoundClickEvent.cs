/*
 * Reports this GameObject to HOManager as a found task when SpriteFound is invoked.
 */
using UnityEngine;

namespace HOSystem
{
    public class OnHOSpriteForceFoundClickEvent : MonoBehaviour
    {
        public void SpriteFound()
        {
            HOManager.TaskFound(gameObject);
        }
    }
}
