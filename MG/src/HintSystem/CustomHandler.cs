/*
 * Hints the custom hint held by HintController. Outside its scene, it opens the dialogue window
 * with that scene name. Inside it, it animates every target from the hint's target function.
 */
namespace HintSystem
{
    public class CustomHandler : HintBehaviour
    {
        public override bool Condition()
        {
            return !string.IsNullOrEmpty(HintController.Instance.CustomHint.Scene);
        }

        public override bool Behaviour()
        {
            CloseNotes();
            if (SceneTransition.Instance.CurrentSceneName != HintController.Instance.CustomHint.Scene)
            {
                _showDialogueWindow?.Invoke(HintController.Instance.CustomHint.Scene);
                return false;
            }
            else
            {
                foreach (var item in HintController.Instance.CustomHint.GetHintTargetFunc())
                {
                    _showAnimation?.Invoke(item);
                }
                // With no discharge check set this returns true; otherwise the check's own result
                // is returned.
                return (HintController.Instance.CustomHint.ShouldHintDischarge == null) || (HintController.Instance.CustomHint.ShouldHintDischarge());
            }
        }
    }
}
