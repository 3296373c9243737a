/*
 * Achievement slot asset for a collectible that adds an icon, a localization key and a count
 * string. The count string is not serialized; CollectiblesPuzzlesController fills it as
 * "\nfound/total" before it shows the achievement request.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu(fileName = "CollectibleData")]
public class CollectibleData : AchievementDataSlot
{
    [SerializeField] private Sprite _collectibleIcon;
    [SerializeField] private string _localizationKey;
    private string _collectiblesCountForPanel;

    public Sprite CollectibleIcon { get => _collectibleIcon; set => _collectibleIcon = value; }
    public string LocalizationKey { get => _localizationKey; set => _localizationKey = value; }
    public string CollectiblesCountForPanel { get => _collectiblesCountForPanel; set => _collectiblesCountForPanel = value; }
}
