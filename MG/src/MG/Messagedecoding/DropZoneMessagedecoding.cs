/*
 * Drop-zone component that drag pieces find by type, holding a preview object reference.
 */
using UnityEngine;

namespace MG.Messagedecoding
{
    public class DropZoneMessagedecoding : DropZoneBase
    {
        public GameObject PreviewObject;
    }
}
