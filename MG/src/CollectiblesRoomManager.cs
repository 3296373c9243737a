/*
 * Restores each placed collectible's found state from the saved "Collectibles" list, where entry i
 * belongs to _collectibles[i]: 0 is unfound, 1 is newly found and 2 is already shown. A missing
 * save is created as all zeros and stored before loading.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public class CollectiblesRoomManager : MonoBehaviour
{
    #region INSPECTOR FIELDS

    [SerializeField] private List<CollectiblesMechanicsBase> _collectibles;
    private List<int> _save;

    #endregion

    #region PUBLIC PROPERTIES

    public List<CollectiblesMechanicsBase> Collectibles { get => _collectibles; private set => _collectibles = value; }

    #endregion


    #region AWAKE/START METHODS

    public void Start()
    {
        if (SaverAdapter.CommonPlayerHasKey("Collectibles"))
        {
            _save = new List<int>();
            _save = JsonConvert.DeserializeObject<List<int>>(SaverAdapter.CommonPlayerGetString("Collectibles"));
        }
        else
        {
            SetDefaultState(0);
            SaveState();
        }
        Load();
    }

    private void SetDefaultState(int state)
    {
        _save = new List<int>();

        for (int i = 0; i < _collectibles.Count; i++)
        {
            _save.Add(state);
        }    
    }

    private void Load()
    {
        for (int i = 0; i < _collectibles.Count; i++)
        {      
            // Init must come before SetFound or SetUnfound, which read the cached components.
            _collectibles[i].Init();

            // The saved list must have at least as many entries as _collectibles.
            if (_save[i] != 0)
            {
                _collectibles[i].SetFound();
                // State 1 plays the found animation once and becomes 2, so the next load shows the
                // item as found without replaying it; the save below keeps that change.
                if (_save[i] == 1)
                {
                    _collectibles[i].ShowJustFoundAnimation();
                    _save[i] = 2;
                }
            }
            else
            {
                _collectibles[i].SetUnfound();
            }
        }
        SaveState();

    }

    protected void SaveState()
    {
        SaverAdapter.CommonPlayerSetString("Collectibles", JsonConvert.SerializeObject(_save));
        SaverAdapter.Save();
    }

    #endregion

}
