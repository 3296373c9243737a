/*
 * Turns authored subtitle entries into blocks and hands them out by playback time, consuming the
 * list from the front. Calls need non-decreasing times and entries sorted by start, since passed
 * blocks are removed and never revisited.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VideoSystem
{
    public class SubtitlesParser
    {
        private readonly List<SubtitleBlock> SUBTITLES;

        public SubtitlesParser(SubtitleData[] subtitles)
        {
            SUBTITLES = Load(subtitles);
        }

        private static List<SubtitleBlock> Load(SubtitleData[] subtitles)
        {
            if (subtitles == null)
            {
                return null;
            }

            var result = new List<SubtitleBlock>();

            for (int i = 0; i < subtitles.Length; i++)
            {
                var subtitle = subtitles[i];
                // An inverted window only logs a warning; the block is still added, with a
                // negative length.
                if (subtitle.TimeWhenVisible.x > subtitle.TimeWhenVisible.y)
                {
                    Debug.LogWarning($"Begin of subtitle bigger then end!!!! Subtitle: {subtitle.StringKey}");
                }
                    
                result.Add(new SubtitleBlock(i, subtitle.TimeWhenVisible.x, subtitle.TimeWhenVisible.y, subtitle.StringKey));
            }

            return result;
        }

        public SubtitleBlock GetForTime(float time)
        {
            if (SUBTITLES.Count <= 0)
            {
                return null;
            }

            var block = SUBTITLES[0];

            // At most one block is dropped per call. With blocks 0–2 and 3–5: time 1 returns the
            // first, 2.5 drops it and returns Blank since 3 > 2.5, 4 returns the second, and 6
            // drops it and returns null, meaning no subtitles remain.
            if (time >= block.To)
            {
                SUBTITLES.RemoveAt(0);

                if (SUBTITLES.Count == 0)
                {
                    return null;
                }

                block = SUBTITLES[0];
            }

            return block.From > time ? SubtitleBlock.Blank : block;
        }
    }
}
