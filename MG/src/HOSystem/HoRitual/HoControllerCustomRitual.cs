/*
 * Handles a failed ritual. In story mode it requests the inventory panel, and in other modes it
 * shows the replay-timers message; after that, every stage is closed.
 */
namespace HOSystem.HoRitual {
    public class HoControllerCustomRitual : HOController{
        public void OnStageFailed() {
            if (PlayerInfo.Instance.IsStoryMode) {
                InterfaceController.Instance.ShowPanelRequest("inventoryPanel");
            } else {
                ShowHoReplayTimersMessage();
            }
            OnHOFailedClose();
        }
        
        private void OnHOFailedClose()
        {
            if (PlayerInfo.Instance.IsStoryMode)
            {
                StopAchievementTimer();
            }

            foreach (HOStageBase stage in HOStages)
            {
                stage.OnHOClose();
            }

            // The current pointer is cleared only while it still refers to this controller, so any
            // other active controller is left alone.
            if (HOManager.CurrentHO == this)
            {
                HOManager.CurrentHO = null;
            }
        }
    }
}
