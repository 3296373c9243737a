/*
 * On enable, shows how many coins are saved for the scenes named hoName and mgName by activating
 * the matching number of icons in each list.
 */
using System.Collections.Generic;
using UnityEngine;

public class WIMapShowCoinsController : MonoBehaviour
{
    [SerializeField] string hoName;

    [SerializeField] List<GameObject> hoIcons = new List<GameObject>(){null, null, null};
    
    [SerializeField] string mgName;

    [SerializeField] List<GameObject> mgIcons = new List<GameObject>(){null, null, null};

    private void OnEnable()
    {
        int numOfCoins = SaverAdapter.CommonPlayerGetInt($"{hoName}_receivedcoins", 0);

        for (int i = 0; i < hoIcons.Count; i++)
        {
            if (hoIcons[i] != null)
            {
                // With 2 coins, icons 0 and 1 show and icon 2 hides. A missing key reads as 0 and
                // hides them all, and null slots are skipped.
                hoIcons[i].SetActive(i < numOfCoins);
            }
        }

        numOfCoins = SaverAdapter.CommonPlayerGetInt($"{mgName}_receivedcoins", 0);

        for (int i = 0; i < mgIcons.Count; i++)
        {
            if (mgIcons[i] != null)
            {
                mgIcons[i].SetActive(i < numOfCoins);
            }
        }
    }
}
