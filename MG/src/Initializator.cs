/*
 * Polls every frame until InterfaceController and InvZonesInstancesController exist, neither
 * loading nor a scene transition is in progress. It then loads the player's current scene in story
 * mode; otherwise it requests the button panel and loads BonusRoom.
 */
using UnityEngine;

public class Initializator : MonoBehaviour
{
    void Update()
    {
        if (InterfaceController.Instance && InvZonesInstancesController.Instance && !InvZonesInstancesController.Instance.IsLoading && !SceneTransition.Instance.IsLoadingInProgress)
        {
            string currentSceneForLoad;

            if (PlayerInfo.Instance.IsStoryMode)
            {
                currentSceneForLoad = PlayerInfo.Instance.GetCurrentScene();
            }
            else
            {
                InterfaceController.Instance.ShowPanelWithButtonsRequest("", null, SetButtonMode.Additive);
                currentSceneForLoad = "BonusRoom";
            }

            SceneTransition.SwitchToScene(currentSceneForLoad);
            
            // Destroying itself stops Update from starting a second switch.
            Destroy(gameObject);
        }
    }
}
