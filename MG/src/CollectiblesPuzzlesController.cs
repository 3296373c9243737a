/*
 * Clickable hidden item whose found state is kept in a saved JSON list of ints under the key in
 * _type, with one slot per item indexed by _id. When enabled, it hides itself in the Museum and
 * standard demo editions, or when its slot is already set. The first click sets the slot to 1,
 * saves, and plays a sound and an animation. It then shows either the puzzle panel (SecretRoom) or
 * an achievement request with a count, and filling every slot grants an achievement.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Newtonsoft.Json;
using System.Linq;

public class CollectiblesPuzzlesController : MonoBehaviour, IPointerDownHandler, IDebuggable
{
    #region INSPECTOR FIELDS

    [SerializeField] private string _type;
    [SerializeField] private int _id;
    [SerializeField] private int _totalNumberOfItems;
    [SerializeField] private CollectibleData _collectibleData;

    #endregion

    #region PRIVATE FIELDS

    private List<int> _save;

    #endregion

    #region PUBLIC VARIABLES

    public event System.Action onClicked;
    public string Type { get => _type; set => _type = value; }
    public int ID { get => _id; set => _id = value; }
    public int TotalNumberOfItems { get => _totalNumberOfItems; set => _totalNumberOfItems = value; }
    public CollectibleData CollectibleData { get => _collectibleData; set => _collectibleData = value; }

    #endregion

    #region AWAKE/DESTROY METHODS

    private void OnEnable()
    {
        if(EditionManager.Instance.CurrentEdition == EditionType.Museum ||
            EditionManager.Instance.CurrentEdition == EditionType.StandardDemoEdition ||
            (ExtractSave(_type) && _save[_id] != 0))
            gameObject.SetActive(false);
    }

    #endregion

    #region INTERFACES IMPLEMENTATION    

    public virtual void OnPointerDown(PointerEventData eventData)
    {
        // Disabled at once, so later clicks on this object are ignored, even when the slot was
        // already set.
        GetComponent<Collider2D>().enabled = false;

        // With no save yet, the list starts as _totalNumberOfItems zeros; an existing save keeps
        // its stored length.
        if (!ExtractSave(_type))
            for (int i = 0; i < _totalNumberOfItems; i++)
                _save.Add(0);

        if (!IsIdValid())
            return;

        if (_save[_id] == 0)
        {

            Animator _animator = gameObject.GetComponent<Animator>();
            StaticInstance<AudioSystem>.Instance.PlayEffectSound(CommonSounds.clk_collect);

            _animator.ResetTrigger("Clicked");
            _animator.SetTrigger("Clicked");
            
            // A value of 1 is the state CollectiblesRoomManager treats as newly found when the key
            // is "Collectibles".
            _save[_id] = 1; // Nova
            SaverAdapter.CommonPlayerSetString(_type, JsonConvert.SerializeObject(_save));
            SaverAdapter.Save();

            // The panel index is the found count minus one: finding the third secret gives 2.
            if(_type == "SecretRoom")
                InterfaceController.Instance.ShowPuzzlePanel(_save.Count(n => n != 0) - 1);
            else
            {
                // With 3 of 10 slots set, this gives "\n3/10".
                _collectibleData.CollectiblesCountForPanel = "\n" + _save.Count(n => n != 0).ToString() + "/" + _save.Count.ToString();
                InterfaceController.Instance.ShowAchievementRequest(CollectibleData);
            }

            
            if (!_save.Contains(0))
            {
                //If made it this way, there will be the Achievement of collecting all the articles in all the themes,
                //also if you open the game in an Internet cafe, the game progress will reset
                //that's why we have to take into account if this is a Secret Room or not.
                ACHIEVEMENTTYPE achievment = _type == "SecretRoom" ? ACHIEVEMENTTYPE.COLLECT_ALL_SECERETS : ACHIEVEMENTTYPE.COMPLETE_GAME_COLLECTIBLES;
                AchievementsController.Instance.GiveAchievement(achievment);
            }
        }
    }

    private bool IsIdValid()
    {
        // Fails when _id reaches either the configured total or the stored list length.
        if (_id >= _totalNumberOfItems || _id >= _save.Count)
        {
            Debug.LogError("Check that puzzle/collectible ID < TotalNumberOfItems (and less than number of elements in a bonus room) and has UNIQUE number.", gameObject);
            return false;
        }

        return true;
    }

    private bool ExtractSave(string key)
    {
        _save = new List<int>();

        if (SaverAdapter.CommonPlayerHasKey(key))
        {
            _save = JsonConvert.DeserializeObject<List<int>>(SaverAdapter.CommonPlayerGetString(key));
            // The result is not used here, so a bad id only produces the log message.
            IsIdValid();
            return true;
        }

        return false;
    }

    public void MakeObjectInactive()
    {
        gameObject.SetActive(false);
        // onClicked listeners are notified, after the object is hidden, only in expedition level
        // mode.
        if (PlayerInfo.CurrentLevelMode == PlayerInfo.LevelMode.expedition)
            onClicked?.Invoke();
    }

    #endregion
}
