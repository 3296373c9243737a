/*
 * Empty abstract base component for gates; declares no members.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public abstract class GateController : MonoBehaviour
{
}
