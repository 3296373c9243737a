/*
 * Holds two GameObject lists for a hint, named for availability checks and hint points, with no
 * logic of its own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HOSystem
{
    public class HOHintAction
    {
        public List<GameObject> ObjectsForCheckIsAvailable = new List<GameObject>();
        public List<GameObject> ObjectsForShowHintPoint = new List<GameObject>();

    }
}
