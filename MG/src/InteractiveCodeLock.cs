/*
 * Builds a combination lock from several dials, each cycling through a set of state objects where
 * only the current one is opaque. Awake adds a Button to each click zone and sets the starting
 * alphas. A click fades the current state out, moves Value on with wrap-around, fades the next
 * state in, then unlocks after animTime and checks whether every dial is at its WinValue.
 */
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine;

public class InteractiveCodeLock : InteractiveManager
{
    [SerializeField] private List<ButtonOfLock> _buttonsOfLock;

    /// <summary>
    /// Used both as the fade length and as the delay before the win check.
    /// </summary>
    public float animTime = 0.2f;

    /// <summary>
    /// Points at the first dial not at its WinValue. Unlike the swappers, this returns an empty
    /// list rather than null when all dials match.
    /// </summary>
    public override List<GameObject> GetHintObject()
    {
        for (int i = 0; i < _buttonsOfLock.Count; i++) 
        {
            if (_buttonsOfLock[i].Value != _buttonsOfLock[i].WinValue) 
            {
                var correctList = new List<GameObject>();
                correctList.Add(_buttonsOfLock[i].ClickZone);
                return correctList;
            }
        }
        return new List<GameObject>();
    }

    private void Awake() {
        for (int i = 0; i < _buttonsOfLock.Count; i++) 
        {
            int closureIndex = i;
            _buttonsOfLock[i].ClickZone.AddComponent<Button>().onClick.AddListener(delegate { 
                OnClickZone(closureIndex); //We should use closure here or every delegate would see the last index
            });

            for (int j = 0; j < _buttonsOfLock[i].StatesGameObject.Length; j++) 
            {
                // Every state object stays active, so visibility is controlled only by image
                // alpha.
                _buttonsOfLock[i].StatesGameObject[j].SetActive(true);
                Image[] images = _buttonsOfLock[i].StatesGameObject[j].GetComponentsInChildren<Image>();
                foreach (var image in images) 
                {
                    Color imageColor = image.color;
                    imageColor.a = j == _buttonsOfLock[i].Value ? 1 : 0; //If this is current state set alpha to 1, else to 0
                    image.color = imageColor;
                }
            }
        }
    }

    public void OnClickZone(int id) 
    {
        LockController.Instance.Lock(this);
        var images = _buttonsOfLock[id].StatesGameObject[_buttonsOfLock[id].Value].GetComponentsInChildren<Image>();
        foreach (Image image in images) 
        {
            ProgramAnimationsManager.AnimateImageAlpha(image, 1, 0, animTime); //Change from 1 to 0
        }

        // The pre-increment writes Value + 1 to the field and then the wrapped value replaces it.
        // With 4 states, Value 3 becomes 0.
        _buttonsOfLock[id].Value = ++_buttonsOfLock[id].Value % _buttonsOfLock[id].StatesGameObject.Length; //Change number
        
        images = _buttonsOfLock[id].StatesGameObject[_buttonsOfLock[id].Value].GetComponentsInChildren<Image>();
        foreach (Image image in images) 
        {
            ProgramAnimationsManager.AnimateImageAlpha(image, 0, 1, animTime); //Change from 0 to 1
        }

        //Wait for animation and try to open lock
        ProgramAnimationsManager.StartTimer(animTime, () => {
            // LockController is unlocked only after the fades finish, and the win check runs
            // straight after.
            LockController.Instance.UnLock(this);
            if (CheckIsWin()) 
            {
                _winAction.SetActive(true);
            }
        });
    }

    public bool CheckIsWin() 
    {
        bool isWin = true;
        for (int i = 0; i < _buttonsOfLock.Count; i++) 
        {
            if (_buttonsOfLock[i].Value != _buttonsOfLock[i].WinValue) 
            {
                isWin = false;
                break;
            }
        }
        return isWin;
    }

    [System.Serializable]
    public class ButtonOfLock {
        public GameObject ClickZone;
        public GameObject[] StatesGameObject;
        public int Value;
        /// <summary>
        /// A click always leaves Value in 0..Length-1, so a clicked dial can never reach the
        /// default of -1. WinValue must be set for the lock to open.
        /// </summary>
        public int WinValue = -1;
    }
}
