/*
 * Lets events or other code call HOManager.MarkExecute for the configured mark name without
 * pointer input.
 */
using UnityEngine;

namespace HOSystem
{
    public class OnHOMarkForceExecuteClickEvent : MonoBehaviour
    {
        public string MarkName;

        public void MarkExecute()
        {
            HOManager.MarkExecute(MarkName);           
        }
    }
}
