/*
 * A single-stage manager bound to the camera stage's state type, marked obsolete.
 */
using MG.Base;
using System;

namespace MG.Cctvcameras
{
    [Obsolete]
    public class MmgCctvcamerasManager : AMgSingleStageManager<MmgCctvcamerasStage.State>
    {
    }
}
