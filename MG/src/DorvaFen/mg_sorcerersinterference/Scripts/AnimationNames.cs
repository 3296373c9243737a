/*
 * Serializable animation name strings: a static pose, attack and static clips for left, right,
 * left-down and right-down hands, turn loss and win clips, a win animation with its start clip,
 * and a stage-two static pose.
 */
namespace DorvaFen.mg_sorcerersinterference.Scripts
{
    [System.Serializable]
    public struct AnimationNames
    {
        public string barlowStatic;
        public string handLeftAttack;
        public string handRightAttack;
        public string handLeftDownAttack;
        public string handRightDownAttack;
        public string handLeftStatic;
        public string handRightStatic;
        public string handLeftDownStatic;
        public string handRightDownStatic;
        public string turnLoss;
        public string turnWin;
        public string winAnimStart;
        public string winAnim;
        public string stageTwoStatic;
    }
}
