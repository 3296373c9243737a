using Sirenix.OdinInspector;
using Sirenix.Serialization;
using Spine;
using Spine.Unity;
using UnityEngine;
using Animation = Spine.Animation;
using AnimationState = Spine.AnimationState;

namespace DorvaFen.mg_fightwithghosts.Scripts
{
    [System.Serializable]
    public class Animations
    {
        public SkeletonAnimation Skeleton;
        [ValueDropdown("GetAnimationNames")]
        public string Static;
        [ValueDropdown("GetAnimationNames")]
        public string Attack;
        [ValueDropdown("GetAnimationNames")]
        public string EndAnimation;

        private Animation _static;
        private Animation _attack;
        private Animation _end;

        public void Init()
        {
            _static = Utilities.SpineUtils.FindAnimation(Skeleton, Static);
            _attack = Utilities.SpineUtils.FindAnimation(Skeleton, Attack);
            _end = Utilities.SpineUtils.FindAnimation(Skeleton, EndAnimation);
        }

        public Animation GetStatic => _static;
        public Animation GetAttack => _attack;
        public Animation GetEnd => _end;

    #if UNITY_EDITOR
        private ValueDropdownList<string> GetAnimationNames()
        {
            var dropdownList = new ValueDropdownList<string>();

            if (Skeleton == null || Skeleton.skeletonDataAsset == null)
                return dropdownList;

            var skeletonData = Skeleton.skeletonDataAsset.GetSkeletonData(true);

            foreach (var item in skeletonData.Animations)
                dropdownList.Add(item.Name);

            return dropdownList;
        }
    #endif
    }
}
