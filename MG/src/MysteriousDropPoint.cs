/*
 * Empty marker; knots identify drop points by finding this component.
 */
using UnityEngine;

public class MysteriousDropPoint : MonoBehaviour
{
}
