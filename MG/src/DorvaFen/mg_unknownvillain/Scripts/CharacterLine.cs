/*
 * One dialogue line: a voice clip, a string passed to the interface while it plays, and an
 * optional lip-sync animation name.
 */
using System;
using UnityEngine;

namespace DorvaFen.mg_unknownvillain.Scripts
{
    [Serializable]
    public class CharacterLine
    {
        [SerializeField] private AudioClip _lineVoice;
        [SerializeField] private string _lineBbT;
        [SerializeField] private string _lipsingAnimationName;

        public AudioClip LineVoice => _lineVoice;
        public string LineBbt => _lineBbT;
        public string LipsingAnimationName => _lipsingAnimationName;
        /// <summary>
        /// An empty or null animation name turns lip sync off for this line.
        /// </summary>
        public bool IsLipsync => !string.IsNullOrEmpty(_lipsingAnimationName);
    }
}
