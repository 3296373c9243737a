/*
 * Serializable record of an item's x and y position, the slot it is in now, and the slot it
 * belongs in.
 */
using System;

namespace DorvaFen.mg_storyofsorrow.Scripts
{
    [Serializable]
    public class ItemInfo
    {
        public float X { get; set; }
        public float Y { get; set; }
        public int CurrentSlotId { get; set; }
        public int CorrectSlotId { get; set; }
    }
}
