/*
 * Asset that pairs each CommonSounds key with the AudioClip to play for it.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "CommonAudioPack", menuName = "CommonAudio")]
public class AudioPack : ScriptableObject
{
    public AudioInfo[] audioInfos;
}

[System.Serializable]
public class AudioInfo
{
    public CommonSounds key;
    public AudioClip clip;
}
