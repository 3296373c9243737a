/*
 * An extension method that counts a TMP text from one integer to another over a duration, first
 * stopping any coroutines already running on that text.
 */
using System.Collections;
using TMPro;
using UnityEngine;

namespace Raldator.MergeDice
{
    public static class ScoreTween
    {
        public static void Fade(this TMP_Text text, int from, int to, float duration)
        {
            text.StopAllCoroutines();
            text.StartCoroutine(FadeCoroutine(text, from, to, duration));
        }

        private static IEnumerator FadeCoroutine(TMP_Text text, int from, int to, float duration)
        {
            float timeElapsed = 0;

            while (timeElapsed < duration)
            {
                timeElapsed += Time.deltaTime;

                // Lerp clamps t, so the last frame shows exactly to. The cast truncates, e.g.
                // going from 0 to 100, t = 0.337 shows 33.
                int score = (int)Mathf.Lerp(from, to, timeElapsed / duration);

                text.text = $"{score}";

                yield return null;
            }
        }
    }
}
