/*
 * A single answer slot holding the arrow object that AnswerCellChanger shows, rotates and hides.
 */
using UnityEngine;

namespace DorvaFen.mg_sorcerersinterference.Scripts
{
    public class Cell : MonoBehaviour
    {
        [SerializeField] private GameObject _answerArrow;

        public GameObject GetAnswerArrow()
        {
            return _answerArrow;
        }
    }
}
