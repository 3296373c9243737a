using System.Collections;
using UnityEngine;

namespace Raldator.MergeDice
{
    /// <summary>
    /// Base class for all game modes
    /// </summary>
    public abstract class GameMode : MonoBehaviour
    {
        public bool IsPlaying { get; set; }

        /// <summary>
        /// Each phase is a coroutine, so a mode can wait across frames between phases.
        /// </summary>
        public abstract IEnumerator StartGame();
        public abstract IEnumerator RunGame();
        public abstract IEnumerator EndGame();
    }
}
