/*
 * Asset describing one video: its clip or, when the clip is missing, placeholder text, plus the
 * audio played with it, skip settings and subtitles.
 */
using UnityEngine;
using UnityEngine.Video;

namespace VideoSystem
{
    [CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/Video", order = 2)]
    public class VideoData : ScriptableObject
    {
        public VideoClip VideoClip;
        public string PlaceholderText;
        public AudioClip Soundtrack;
        public AudioClip Voice;

        private SubtitleData[] _previousSubtitles;

        public bool IsSkippable = true;
        public float SkipIsOnInSec = 3;
        public SubtitleData[] Subtitles = new SubtitleData[0];
    }
}
