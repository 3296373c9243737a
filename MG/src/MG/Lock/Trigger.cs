/*
 * Declares an empty MonoBehaviour in the lock namespace that has no members.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;

namespace MG.Lock
{
    public class Trigger : MonoBehaviour
    {
        
    }
}
