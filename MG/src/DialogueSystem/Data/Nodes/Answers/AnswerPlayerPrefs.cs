using System;
using Galrelio.UIElements;

namespace DialogueSystem.Data.Nodes.Answers
{
    /// <summary>
    /// An answer that, when chosen, saves Value under SaveKey for the player; a Player Int Value
    /// dependency reads it back.
    /// </summary>
    [Serializable]
    [GenericObjectName("Player Prefs")]
    public class AnswerPlayerPrefs : AAnswer
    {
        public string SaveKey;
        public int Value;

        /// <summary>
        /// An empty key saves nothing.
        /// </summary>
        public override void FinishAnswer()
        {
            base.FinishAnswer();

            if (string.IsNullOrEmpty(SaveKey))
                return;

            SaverAdapter.SetInt(SaveKey, Value);
        }
    }
}
