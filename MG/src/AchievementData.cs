/*
 * ScriptableObject asset, created from the Achievement asset menu, holding one achievement's type,
 * icon, name and description. Type and Icon can be set from any code, while Name and Description
 * can be set only inside the class.
 */
using UnityEngine;
using Utilities;

    [CreateAssetMenu(fileName = "NewAchievementData", menuName = "Achievement")]
    public class AchievementData : AchievementDataSlot
    {
        [SerializeField]
        private ACHIEVEMENTTYPE _type;
        
        [SerializeField]
        private Sprite _icon;
        
        [SerializeField]
        private string _name;
        
        [SerializeField]
        private string _description;

        public ACHIEVEMENTTYPE Type { get => _type; set => _type = value; }
        public Sprite Icon { get => _icon; set => _icon = value; }
        public string Name { get => _name; private set => _name = value; }
        public string Description { get => _description; private set => _description = value; }
    }
