using System;
using UnityEngine;

/// <summary>
/// One right answer of InteractiveLens: the button to click and the task picture shown for it.
/// </summary>
[Serializable]
public class InteractiveLensStruct
{
    public InteractiveLensButton Button;
    public Sprite Task;
}
