using UnityEngine;

namespace Cheater
{
    /// <summary>
    /// Asset listing the game's events for the cheater's event page.
    /// </summary>
    public class EventMap : ScriptableObject
    {
    }
}
