/*
 * A minigame manager whose state, load, save, skip, reset, win-check and win overrides do nothing;
 * enabling it only activates the inherited _winAction object.
 */
using UnityEngine;

public class MgDummy : MgManager
{
    #region Unity methods

protected override void SetDefaultState()
{
}
protected override void LoadGame()
{
}
public override void SkipMg()
{
}
public override void ResetMg()
{
}
protected override void CheckWin()
{
}
protected override void Win()
{
}
protected override void SaveState()
{
}

private void OnEnable()
{
    _winAction.SetActive(true);
}
    #endregion

}
