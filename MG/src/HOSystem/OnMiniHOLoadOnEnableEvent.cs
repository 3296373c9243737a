/*
 * Calls TryLoad on the assigned MiniHOController each time this component is enabled.
 */
using UnityEngine;

namespace HOSystem
{
    public class OnMiniHOLoadOnEnableEvent : MonoBehaviour
    {
        public MiniHOController MiniHOController;
        
        private void OnEnable()
        {
            MiniHOController.TryLoad();
        }
    }
}
