/*
 * Binds the shared single-stage manager to the escape controller's state type.
 */
using MG.Base;
using System;
using MG.Criminalsymbols;
using UnityEngine;
using UnityEngine.UI;


namespace MG.Escape
{
    [Obsolete]
    public class MgEscapeManager : AMgSingleStageManager<EscapeController.State>
    {
    }
}
