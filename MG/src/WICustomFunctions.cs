/*
 * Forwards a location name to the MapManager instance: one method sets its blocked status to true,
 * the other calls OpenAccessLocation.
 */
using UnityEngine;
using Map;

public class WICustomFunctions : MonoBehaviour
{
    public void BlockLocation(string locationName)
    {
        StaticInstance<MapManager>.Instance.ChangeLocationBlockedStatus(locationName, true);
    }
    public void UnblockLocation(string locationName)
    {
        StaticInstance<MapManager>.Instance.OpenAccessLocation(locationName);
    }
}
