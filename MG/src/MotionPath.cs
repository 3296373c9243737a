/*
 * An empty marker component; KnotMovement compares exited triggers against its own instance.
 */
using UnityEngine;

public class MotionPath : MonoBehaviour
{
}
