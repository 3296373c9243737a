/*
 * Marks a drop target with a group; DragObjectDemonicball accepts only zones whose group equals
 * its own.
 */
using UnityEngine;
using Newtonsoft.Json;

namespace MG.Demonicball
{
    public class DropZoneDemonicball : DropZoneBase
    {
        [SerializeField] private MgDemonicballStage.DragDropGroup _dragDropGroup;
        public MgDemonicballStage.DragDropGroup DragDropGroup => _dragDropGroup;
    }
}
