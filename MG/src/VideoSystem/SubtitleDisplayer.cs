using System.Collections;
using TMPro;
using UnityEngine;

namespace VideoSystem
{
    /// <summary>
    /// Writes a video's subtitles into its two text outputs as playback time passes. Time counts
    /// unscaled from Begin, so a paused game does not hold the subtitles back.
    /// </summary>
    public class SubtitleDisplayer : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;
        [SerializeField] private TMP_Text _text2;

        public TMP_Text Text => _text;
        public TMP_Text Text2 => _text2;

        /// <summary>
        /// Each subtitle's StringKey is looked up in tableName; gaps between subtitles show no
        /// text, and the outputs are cleared once every subtitle has passed.
        /// </summary>
        public IEnumerator Begin(SubtitleData[] subtitles, string tableName)
        {
            if (subtitles == null)
            {
                yield break;
            }

            var parser = new SubtitlesParser(subtitles);
            var time = 0f;
            SubtitleBlock shown = null;
            SubtitleBlock block;
            while ((block = parser.GetForTime(time)) != null)
            {
                if (block != shown)
                {
                    shown = block;
                    var line = block == SubtitleBlock.Blank ? "" : LocalizationController.GetLocalizedString(tableName, block.Text);
                    _text.text = line;
                    _text2.text = line;
                }

                yield return null;
                time += Time.unscaledDeltaTime;
            }

            _text.text = "";
            _text2.text = "";
        }
    }
}
