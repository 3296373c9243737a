/*
 * Drop target for the make-up drag items; it adds nothing to its base.
 */
using MG.Base;
using UnityEngine;

namespace MG.Applymakeup
{
    public class DropZoneApplymakeup : DropZoneBase
    {
    }
}
