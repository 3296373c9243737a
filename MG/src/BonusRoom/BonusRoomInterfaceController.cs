/*
 * Gives single-instance access to the bonus room's collectibles UI. Awake initialises the notes
 * back screen and the zone controller once. The public methods then forward popup and zone
 * requests to the serialized controllers.
 */
using UnityEngine;

namespace BonusRoom
{
    public class BonusRoomInterfaceController : MonoBehaviour
    {
        public static BonusRoomInterfaceController Instance;

        [SerializeField]
        private CollectiblesPopupController _collectiblesPopup;

        [SerializeField]
        private CollectiblesZoneController _collectiblesZones;

        [SerializeField]
        private Notes.BigNotesBackscreenController _collectiblesNotesBackScreen;

        public Notes.BigNotesBackscreenController CollectiblesNotesBackScreen => _collectiblesNotesBackScreen;
        public CollectiblesZoneController CollectiblesZones => _collectiblesZones;

        private void Awake()
        {
            // A duplicate destroys itself before any Init runs, so the two controllers are
            // initialised only by the first instance.
            if (!Instance)
            {
                Instance = this;

                _collectiblesNotesBackScreen.Init();
                _collectiblesZones.Init();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// The description defaults to null and is passed to the popup unchanged.
        /// </summary>
        public void ShowCollectiblesPopup(string name, string description = null)
        {
            _collectiblesPopup.Show(name, description);
        }

        public void HideCollectiblesPopup()
        {
            _collectiblesPopup.Hide();
        }

        public void ShowCollectiblesZone(string name, string description, Sprite picture, CollectiblesMechanicsBase collectible)
        {
            _collectiblesZones.Open(name, description, picture, collectible);
        }
    }
}
