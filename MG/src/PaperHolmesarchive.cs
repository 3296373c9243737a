/*
 * Lists the puzzle piece objects that belong to one paper of the archive puzzle.
 */
using System.Collections.Generic;
using UnityEngine;

public class PaperHolmesarchive : MonoBehaviour
{
    [SerializeField] private List<GameObject> _puzzles;
    public List<GameObject> Puzzles { get => _puzzles; private set => _puzzles = value; }
}
