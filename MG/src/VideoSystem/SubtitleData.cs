/*
 * Serialized subtitle entry: a text key plus a window whose x starts and y ends it.
 */
using System;
using UnityEngine;

namespace VideoSystem
{
    [Serializable]
    public class SubtitleData
    {
        [SerializeField] public string StringKey;

        public float Min;

        public Vector2 TimeWhenVisible = new Vector2(0f, 10f);
        public float Max = 50f;
    }
}
