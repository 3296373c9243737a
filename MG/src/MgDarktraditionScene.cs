/*
 * Per-scene data: its root object, the actions run when it is solved, and its variant objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class MgDarktraditionScene
{
    public GameObject SceneObject;
    public List<ActionStep> StepsOnSceneWin;
    public MgDarktraditionVariantController[] Objects;
}
