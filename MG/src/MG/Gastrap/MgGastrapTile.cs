/*
 * Stores a tile's board column X and row Y in serialized backing fields.
 */
using UnityEngine;

namespace MG.Gastrap
{
    public class MgGastrapTile : MonoBehaviour
    {
        [field:SerializeField] 
        public int X { get; set; }
        [field:SerializeField]
        public int Y { get; set; }
    }
}
