/*
 * Static access point that prefers the new DialogueManager instance, falls back to the old
 * manager, and relays start and finish events.
 */
using DialogueSystem.Old;
using System;

namespace DialogueSystem
{
    public static class DialogueManagerWrapper
    {
        public static Action OnDialogueStart;
        public static Action OnDialogueFinish;
        public static IDialogueManager Instance => StaticInstance<DialogueManager>.Instance != null ? StaticInstance<DialogueManager>.Instance : DialogueManagerOld.Instance;
        public static bool IsOldSystem => DialogueManagerOld.Instance != null;
    }
}
