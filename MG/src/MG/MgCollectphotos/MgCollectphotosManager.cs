using System;
using MG.Base;

namespace MG.MgCollectphotos
{
    /// <summary>
    /// This class shows how to create managers for a single state.
    /// </summary>
    [Obsolete]
    public class MgCollectphotosManager : AMgSingleStageManager<MgCollectphotos.State>
    {
       
    }
}
