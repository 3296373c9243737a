/*
 * Serializable ordered list of character lines, which the stage plays one after another.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorvaFen.mg_unknownvillain.Scripts
{
    [Serializable]
    public class DialogueSequence
    {
        [SerializeField] private List<CharacterLine> _charactersLines;

        public List<CharacterLine> GetCharactersLine => _charactersLines;
    }
}
