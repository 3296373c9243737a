/*
 * Abstract base for objects that present one dialogue node through a DialogueController.
 * Subclasses supply Display and may clean up in OnNodeFinished, while ShowCharacter does the
 * shared setup of view, character, text and voice.
 */
using System;

namespace DialogueSystem.Old {
    [Obsolete]
    public abstract class NodeDisplayer : ICharacterDisplayer {
        public abstract void Display(DialogueController dialogueController);

        public virtual void OnNodeFinished() { }

        public virtual void ShowCharacter(DialogueNodeData data, DialogueController controller,
                                          bool loopFirstAnimation = true, Action OnFirstAnimationEnd = null) {
            controller.TurnOnCharacterView();
            controller.TurnOnObjectOnNodeStart(data.ObjectToTurnOnStart);

            // With no character, only the view, start object, text and voice are set, and the
            // callback is not handed to the controller.
            if (data.Character != null)
                controller.InstantiateCharacter(data.Character, data.AnimationNamesToAnimators, data.LipsingKey,
                                                loopFirstAnimation, OnFirstAnimationEnd);

            controller.SetNPCText(data.NPCText, data.NPCName);
            controller.PlayVoiceOnNode(data.VoiceClip);
        }
    }
}
