/*
 * Empty marker component that the character's trigger looks for to detect the maze exit.
 */
using UnityEngine;

namespace DorvaFen.mg_tokoalas.Scripts
{
    public class MgToKoalasMazeEnd : MonoBehaviour
    {
        
    }
}
