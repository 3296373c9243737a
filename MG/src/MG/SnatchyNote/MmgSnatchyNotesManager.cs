/*
 * An empty single-stage manager, marked obsolete, typed on the snatchy-notes stage state.
 */
using System;
using MG.Base;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using ObsoleteAttribute = System.ObsoleteAttribute;

namespace MG.SnatchyNote
{
    [Obsolete]
    public class MmgSnatchyNotesManager : AMgSingleStageManager<MmgSnatchyNotesStage.State>
    {
    }
}
