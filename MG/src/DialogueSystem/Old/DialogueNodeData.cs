using System;
using System.Collections.Generic;
using Character;
using DialogueSystem.View.Notes;
using UnityEngine;

namespace DialogueSystem.Old
{
    /// <summary>
    /// One legacy dialogue node. What is set decides how it shows: EventData an event, NotePrefab a
    /// note, Answers answer buttons, none of them a click to go on.
    /// </summary>
    [Serializable]
    public class DialogueNodeData
    {
        public CharacterView Character;
        /// <summary>
        /// Animations the character plays; the first one starts with the node.
        /// </summary>
        public List<string> AnimationNamesToAnimators = new List<string>();
        /// <summary>
        /// Lip-sync key of the node's voice, handed to the controller with the character.
        /// </summary>
        public string LipsingKey;
        public string NPCName;
        public string NPCText;
        public AudioClip VoiceClip;
        public GameObject ObjectToTurnOnStart;
        public List<AnswerBase> Answers = new List<AnswerBase>();
        public bool ActivateTutorial;
        [SerializeReference] public IDialogueEventData EventData;
        public DialogueSmallUniversalNoteController NotePrefab;
    }
}
