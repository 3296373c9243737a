/*
 * Holds each slot's correct and wrong step lists and its occupancy flag.
 */
using System.Collections.Generic;
using UnityEngine;

public class MmgEvilPrincessDropZone : DropZoneBase
{
    public List<ActionStep> _correctSteps;
    public List<ActionStep> _wrongSteps;
    public bool isFree = true;
}
