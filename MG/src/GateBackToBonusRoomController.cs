/*
 * Gate back to the bonus room scene named by the inherited _sceneName. Hovering shows a localized
 * popup. A click from a scene whose name starts with "mg_" or "ho_" pauses time and asks for
 * confirmation. A click from any other scene leaves at once.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GateBackToBonusRoomController : GateToSceneController
{
    public override void OnPointerEnter(PointerEventData eventData)
    {
        InterfaceController.Instance.ShowPopup(LocalizationController.GetLocalizedString("BonusRoom", "BonusContent"));
    }
    
    public override void OnPointerDown(PointerEventData eventData)
    {
        string currentScene = SceneTransition.Instance.CurrentSceneName;
        if (currentScene.StartsWith("mg_") || currentScene.StartsWith("ho_"))
        {
            TimeManager.Pause = true;
            InterfaceController.Instance.OpenMessageWindow(LocalizationController.GetLocalizedString("BonusRoom", "leave_ho_mg_replay"), false, GoToBonusContent, CancelGoToBonusContent);
        }
        else
        {
            // Hands the current level mode to BonusRoomController before clearing the player's
            // mode, so the order matters.
            BonusRoom.BonusRoomController.Mode = PlayerInfo.CurrentLevelMode; 
            PlayerInfo.Instance.SetCurrentLevelMode(PlayerInfo.LevelMode.none);
            SceneTransition.SwitchToScene(_sceneName);
        }
    }

    public void GoToBonusContent()
    {
        // The confirmed path also stops voices and effects, unpauses, and closes the window before
        // the same hand-off and scene switch.
        StaticInstance<AudioSystem>.Instance.StopAllVoices();
        StaticInstance<AudioSystem>.Instance.StopAllEffects ();
        
        TimeManager.Pause = false;
        InterfaceController.Instance.CloseMessageWindow ();
        BonusRoom.BonusRoomController.Mode = PlayerInfo.CurrentLevelMode; 
        PlayerInfo.Instance.SetCurrentLevelMode(PlayerInfo.LevelMode.none);
        SceneTransition.SwitchToScene(_sceneName);
    }
    
    public void CancelGoToBonusContent()
    {
        // Cancelling only unpauses and closes the window; the scene stays.
        TimeManager.Pause = false;
        InterfaceController.Instance.CloseMessageWindow ();
    }
}
