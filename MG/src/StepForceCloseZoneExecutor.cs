/// <summary>
/// Closes the player's active zone and finishes the step when the zone's OnClose event fires. The
/// listener removes itself first, so later closes no longer touch this step. With no active zone,
/// the step is done at once.
/// </summary>
public class StepForceCloseZoneExecutor : IStepExecutor
{
    public void Execute(ActionStep toClose)
    {
        ZoneControllerBase zoneControllerBase = PlayerInfo.Instance.ActiveZone;
        if (zoneControllerBase != null)
        {
            UnityEngine.Events.UnityAction onClose = null;
            onClose = () =>
            {
                zoneControllerBase.OnClose.RemoveListener(onClose);
                toClose.IsDone = true;
            };
            zoneControllerBase.OnClose.AddListener(onClose);
            zoneControllerBase.CloseZone();
        }
        else
        {
            toClose.IsDone = true;
        }
    }

    public void Load(ActionStep toExecute)
    {
        UnityEngine.Debug.LogWarning("Tried to load unsupported step action! " + GetType());
    }
}
