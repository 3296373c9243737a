/*
 * Unity view for one Spine-animated UI character: it plays or samples animations on its
 * SkeletonGraphic and attaches other objects to the skeleton. Attachment first looks for a bone
 * named with the object_slot_ prefix plus an index and makes the object follow it. Without an
 * animator or that bone it falls back to a Transform container at the same index in
 * _attachmentContainers. GetAttachableBoneName and Editor_GetAttachableBoneIndex convert between
 * index and name, and the editor helpers list animation names and every index that can take an
 * attachment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utilities;

namespace Character
{
    public class CharacterView : MonoBehaviour
    {
        [SerializeField] private CanvasGroup _canvasGroup;
        [SerializeField] private Spine.Unity.SkeletonGraphic _skeletonAnimator;
        /// <summary>
        /// Fallback parents indexed like the bones, so slot 2 means bone object_slot_2 or element
        /// 2; entries may be null.
        /// </summary>
        [SerializeField] private Transform[] _attachmentContainers;

        public CanvasGroup CanvasGroup => _canvasGroup;

        /// <summary>
        /// Replaces whatever runs on track 0; onComplete runs on the entry's Complete event, and
        /// runs at once when no animator is assigned so callers waiting on it still continue.
        /// </summary>
        public void PlayAnimation(string animationName, Action onComplete = null, bool isLooped = false)
        {
            if (_skeletonAnimator == null)
            {
                Log.Warning(Log.LogType.TechDesign, $"Character ({name}) has no assigned skeleton animator", this);
                onComplete?.Invoke();
                return;
            }

            var animationState = _skeletonAnimator.AnimationState;
            var trackEntry = animationState.SetAnimation(0, animationName, isLooped);
            trackEntry.Complete += entry => onComplete?.Invoke();
        }

        public void LoadAnimation(string animationName, bool isLooped = false)
        {
            if (_skeletonAnimator == null)
            {
                Log.Warning(Log.LogType.TechDesign, $"Character ({name}) has no assigned skeleton animator", this);
                return;
            }

            // Only samples the animation through SpineUtils, without starting playback.
            SpineUtils.SampleAnimationAtStartEnd(_skeletonAnimator, animationName, isLooped);
        }

        #region Event_Attachment_Methods

        private const string AttachBonePrefix = "object_slot_";

        /// <summary>
        /// Adds a BoneFollowerGraphic to the given object itself, following position only since
        /// rotation and flip following are off, and returns that same object. If the bone path
        /// fails it tries the container; when both fail it returns null and the object stays where
        /// it was.
        /// </summary>
        public GameObject CreateBoneFollowerContainer(GameObject followerObj, int boneIndex)
        {
            if (_skeletonAnimator != null)
            {
                var boneName = GetAttachableBoneName(boneIndex);
                var bone = _skeletonAnimator.Skeleton.FindBone(boneName);

                if (bone != null)
                {
                    var boneFollower = followerObj.AddComponent<Spine.Unity.BoneFollowerGraphic>();
                    boneFollower.followBoneRotation = false;
                    boneFollower.followSkeletonFlip = false;

                    boneFollower.SkeletonGraphic = _skeletonAnimator;
                    boneFollower.bone = bone;
                    boneFollower.boneName = boneName;
                    return followerObj;
                }
                else
                {
                    Log.Warning(Log.LogType.TechDesign, $"Skeleton animator has no bone {boneName}", this);
                }
            }
            else
            {
                Log.Warning(Log.LogType.TechDesign, $"Skeleton animator is null {this.name}", this);
            }

            if (TryAttachToContainer(followerObj, boneIndex))
            {
                return followerObj;
            }

            Log.Error(Log.LogType.TechDesign,
                $"Could not attach {followerObj.name} to any bone. No skeleton animators and container has no target for bone {this.name}", this);
            return null;
        }

        private bool TryAttachToContainer(GameObject attachment, int containerIndex)
        {
            // Out-of-range indexes log a warning, while a null slot fails silently; success
            // parents the object and zeroes its local position so it sits on the container's
            // origin.
            if (containerIndex < 0 || containerIndex >= _attachmentContainers.Length)
            {
                Log.Warning(Log.LogType.TechDesign, "Not found container", null);
                return false;
            }

            var container = _attachmentContainers[containerIndex];
            if (container == null)
            {
                return false;
            }

            attachment.transform.SetParent(container);
            attachment.transform.localPosition = Vector3.zero;
            return true;
        }

        #endregion Event_Attachment_Methods

        #region Editor_Methods

        public IEnumerable<string> Editor_GetAnimations()
        {
            if (_skeletonAnimator == null || _skeletonAnimator.SkeletonData == null)
            {
                Log.Warning(Log.LogType.TechDesign, "CharacterView don't have skeleton graphics, or it is invalid!", this);
                return new string[] { };
            }

            return _skeletonAnimator.SkeletonData.Animations.Select(item => item.Name);
        }

        /// <summary>
        /// Starts with skeleton bones carrying the prefix, then scans indexes up to the larger of
        /// the container count and the highest bone index plus one, adding names for non-null
        /// containers not already listed. Example: bones object_slot_0 and object_slot_3 with two
        /// containers where only element 1 is set gives maxIndex 4 and the list object_slot_0,
        /// object_slot_3, object_slot_1.
        /// </summary>
        public List<string> Editor_GetAttachableBones()
        {
            List<string> attachableBones = new List<string>();
            if (_skeletonAnimator!= null && _skeletonAnimator.SkeletonData != null)
            {
                attachableBones = _skeletonAnimator.SkeletonData
                    .Bones.Where(bone => bone.Name.StartsWith(AttachBonePrefix)).Select(bone => bone.Name)
                    .ToList();
            }
            else
            {
                Log.Warning(Log.LogType.TechDesign, "CharacterView don't have skeleton graphics, or it is invalid!");
            }



            int maxIndex = _attachmentContainers.Length;
            foreach (var bone in attachableBones)
            {
                // Names whose suffix does not parse give -1, so plus one they never raise
                // maxIndex.
                int index = Editor_GetAttachableBoneIndex(bone) + 1;
                if (index > maxIndex)
                {
                    maxIndex = index;
                }
            }

            for (int i = 0; i < maxIndex; i++)
            {
                string editorName = GetAttachableBoneName(i);
                if (!attachableBones.Contains(editorName))
                {
                    if (_attachmentContainers.Length > i && _attachmentContainers[i] != null)
                    {
                        attachableBones.Add(editorName);
                    }
                }
            }



            return attachableBones;
        }

        public static string GetAttachableBoneName(int boneIndex)
        {
            return AttachBonePrefix + boneIndex;
        }

        /// <summary>
        /// Example: object_slot_12 gives 12; null, empty, another prefix or a non-numeric suffix
        /// give -1.
        /// </summary>
        public static int Editor_GetAttachableBoneIndex(string editorName)
        {
            if (!string.IsNullOrEmpty(editorName) && editorName.StartsWith(AttachBonePrefix) &&
                int.TryParse(editorName.Substring(AttachBonePrefix.Length,
                    editorName.Length - AttachBonePrefix.Length), out var boneIndex))
            {
                return boneIndex;
            }

            return -1;
        }
    }

    #endregion Editor_Methods
}
