/*
 * Holds serialized settings for one scale pan: starting weight, drop collider and a hidden
 * transform.
 */
using System;

using UnityEngine;
using UnityEngine.Serialization;

namespace Interactive.Scales
{
[Serializable]
public class Scale
{
	[Tooltip("In case left and right scales have different initial weight.")]
	public float InitialWeight;
	public Collider2D DropCollider;

	[HideInInspector] public Transform Transform;
}
}
