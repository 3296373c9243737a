/*
 * Layers Spine skins on a skeleton according to which animation is playing. When an animation
 * named in a serialized pair starts, that pair's Skin is marked on in a shared on/off table. When
 * that track entry completes, the pair's RemoveSkin is marked off. After each change, all skins
 * marked on are merged into one new skin that is applied to the skeleton. Table entries persist
 * across animations, so a skin stays on until some pair's RemoveSkin names it.
 */
using System.Collections.Generic;
using UnityEngine;
using Spine.Unity;
using Spine;

namespace Utilities
{
    [RequireComponent(typeof(ISkeletonAnimation))]
    public sealed class SpineSkinsOnPlayEnabler : MonoBehaviour
    {
        [SerializeField] private AnimationSkinPair[] _animsToSkinData;

        private ISkeletonAnimation _skeletonAnimation;
        private IAnimationStateComponent _animationState;
        private Dictionary<Skin, bool> _state = new();

        // === Structure ===

        [System.Serializable]
        private struct AnimationSkinPair
        {
            public string Animation;
            public string Skin;
            public string RemoveSkin;
        }

        // === Unity Methods ===

        private void Awake()
        {
            _skeletonAnimation = GetComponent<ISkeletonAnimation>();
            _animationState = GetComponent<IAnimationStateComponent>();
        }

        private void OnEnable()
        {
            // Relies on Awake having fetched the components. The handler is removed in OnDisable,
            // so a disabled component stops reacting.
            _animationState.AnimationState.Start += OnAnimationStart;
        }

        private void OnDisable()
        {
            _animationState.AnimationState.Start -= OnAnimationStart;
        }

        // === Setup Methods ===

        private void OnAnimationStart(TrackEntry trackEntry)
        {
            // Only the first pair whose Animation equals the started animation's name is used. A
            // skin name that is not in the skeleton data yields null, and AddSkin ignores it.
            var index = System.Array.FindIndex(_animsToSkinData, x => x.Animation == trackEntry.Animation.Name);

            if(index > -1)
            {
                Skin skin = _skeletonAnimation.Skeleton.Data.FindSkin(_animsToSkinData[index].Skin);
                AddSkin(skin);

                // Complete also fires at the end of each loop of a looping entry. OnAnimationEnd
                // unsubscribes on its first call, so the removal happens once.
                trackEntry.Complete += OnAnimationEnd;
            }
        }

        private void OnAnimationEnd(TrackEntry trackEntry)
        {
            var index = System.Array.FindIndex(_animsToSkinData, x => x.Animation == trackEntry.Animation.Name);

            if (index > -1)
            {
                Skin skin = _skeletonAnimation.Skeleton.Data.FindSkin(_animsToSkinData[index].RemoveSkin);
                RemoveSkin(skin);

                trackEntry.Complete -= OnAnimationEnd;
            }
        }

        private void AddSkin(Skin newOne)
        {
            if (newOne != null)
            {
                if (_state.ContainsKey(newOne))
                    _state[newOne] = true;
                else
                    _state.Add(newOne, true);

                UpdateSkin();
            }
        }

        private void RemoveSkin(Skin oldOne)
        {
            if (oldOne != null)
            {
                if (_state.ContainsKey(oldOne))
                    _state[oldOne] = false;
                else
                    _state.Add(oldOne, false);

                UpdateSkin();
            }
        }

        private void UpdateSkin()
        {
            // The skin is rebuilt from scratch each time so that a skin switched off is dropped;
            // with X on and Y off, the result holds only X.
            Skin skin = new Skin("custom");
            foreach (var unlockedSkin in _state)
            {
                if (unlockedSkin.Value)
                {
                    skin.AddSkin(unlockedSkin.Key);
                }
            }

            _skeletonAnimation.Skeleton.SetSkin(skin);
        }
    }
}
