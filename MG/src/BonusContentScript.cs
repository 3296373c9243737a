/*
 * Logs and then switches to the main menu scene when GoBack is invoked.
 */
using UnityEngine;
using UnityEngine.UI;

public class BonusContentScript : MonoBehaviour
{    
    public void GoBack()
    {
        Debug.Log("back");        
        SceneTransition.SwitchToScene("MainMenu");
    }
}
