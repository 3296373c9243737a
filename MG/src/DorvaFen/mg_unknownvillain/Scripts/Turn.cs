/*
 * Serializable data for one turn: the containers in the order they must be clicked, and its
 * dialogue sequences (the first opens the turn, the last plays after the final turn). It also
 * holds the CanvasGroup containing the containers, and how many correct clicks complete the turn.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DorvaFen.mg_unknownvillain.Scripts
{
    [Serializable]
    public class Turn
    {
        [SerializeField] private List<MgUnknownVillainContainer> _turnSequence;
        [SerializeField] private List<DialogueSequence> _dialogueSequences;
        [SerializeField] private CanvasGroup _containersPack;
        [SerializeField] private int _correctAnswersCount;
        
        public List<MgUnknownVillainContainer> GetTurnSequence() => _turnSequence;
        public int GetCorrectAnswersCount() => _correctAnswersCount;

        public List<DialogueSequence> GetDialogueSequences => _dialogueSequences;

        public CanvasGroup GetContainerPack => _containersPack;
    } 
}
