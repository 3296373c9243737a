/*
 * Holds the Animator, the name of one of its controller's clips and an optional sound for a note's
 * custom show or hide transition. The inspector dropdown for Clip lists that controller's clip
 * names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;

namespace Notes
{
    [Serializable]
    public class CustomAnimation
    {
        public Animator Animator;
        [ValueDropdown("GetAnimsNames")] public string Clip;
        public AudioClip Sound;

        private IList<ValueDropdownItem<string>> GetAnimsNames()
        {
            if (Animator == null)
                return null;

            AnimationClip[] clips = Animator.runtimeAnimatorController.animationClips;
            ValueDropdownList<string> list = new ValueDropdownList<string>();

            foreach (var clip in clips)
            {
                list.Add(clip.name);
            }

            return list;
        }
    }
}
