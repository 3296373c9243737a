/*
 * Compares an integer read through SaverAdapter under SaveKey with Value, using the chosen
 * comparison. The saved value is always the left operand.
 */
using System;
using Galrelio.UIElements;
using UnityEngine.Serialization;

namespace DialogueSystem.Data.Nodes.Dependencies
{
    [Serializable]
    [GenericObjectName("Player Int Value")]
    public class DependencyPlayerIntValue : ADependency
    {
        [Serializable]
        public enum ComparisonType
        {
            Equal,
            NotEqual,
            Less,
            LessOrEqual,
            Greater,
            GreaterOrEqual
        }
        
        public string SaveKey;

        /// <summary>
        /// Data serialized under the name MinValue loads into this field. With the GreaterOrEqual
        /// default, it still acts as an inclusive lower bound.
        /// </summary>
        [FormerlySerializedAs("MinValue")]
        public int Value;
        public ComparisonType Comparison = ComparisonType.GreaterOrEqual;
        
        public override bool CheckDependency()
        {
            // The saved value is on the left: with Value 5 and Less, a saved 4 passes and a saved
            // 5 fails.
            int current = SaverAdapter.GetInt(SaveKey);
            switch (Comparison)
            {
                case ComparisonType.Equal:
                    return current == Value;
                case ComparisonType.NotEqual:
                    return current != Value;
                case ComparisonType.Less:
                    return current < Value;
                case ComparisonType.LessOrEqual:
                    return current <= Value;
                case ComparisonType.Greater:
                    return current > Value;
                case ComparisonType.GreaterOrEqual:
                    return current >= Value;
            }

            // Reached only when Comparison holds a value outside the six named members.
            return false;
        }
    }
}
