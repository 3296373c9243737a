using System.Collections.Generic;
using UnityEngine;

namespace Audio.AudioSystem
{
    /// <summary>
    /// A scene's music list: on Start it hands its clips to AudioSystem, which keeps it as the last
    /// holder so PlayLastSoundHolder can pass them again.
    /// </summary>
    public class SoundHolder : MonoBehaviour
    {
        [SerializeField] private List<AudioClip> _audioClips = new List<AudioClip>();

        public List<AudioClip> AudioClips => _audioClips;

        private void Start()
        {
            PassClips();
        }

        public void PassClips()
        {
            StaticInstance<global::AudioSystem>.Instance.ChangeMusicList(this);
        }
    }
}
