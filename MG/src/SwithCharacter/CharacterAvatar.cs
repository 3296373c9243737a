/*
 * Serializable character entry: a name, an avatar sprite and a specialties key.
 */
using System;
using UnityEngine;
namespace SwithCharacter
{
    [Serializable]
    public struct CharacterAvatar
    {
        public string Name;
        public Sprite Avatar;
        public string SpecialtiesKey;
    }
}
