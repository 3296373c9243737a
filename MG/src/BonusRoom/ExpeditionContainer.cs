/*
 * Asset that stores two editable lists of replay previews, one for the main game and one for the
 * bonus chapter, exposed through the Backs and BacksBonus properties.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BonusRoom
{
	public class ExpeditionContainer : ScriptableObject
	{
		[SerializeField] 
        private List<MgHoReplaysContainer.ReplayPreview> _previewsList = new List<MgHoReplaysContainer.ReplayPreview>();
        [SerializeField] 
        private List<MgHoReplaysContainer.ReplayPreview> _previewsBonusList = new List<MgHoReplaysContainer.ReplayPreview>();

        public List<MgHoReplaysContainer.ReplayPreview> Backs
        {
            get
            {
                return _previewsList;
            }
            // The setter replaces the list reference, so code that fetched the previous list keeps
            // seeing that old list.
            set
            {
                _previewsList = value;
            }
        }
        
        public List<MgHoReplaysContainer.ReplayPreview> BacksBonus
        {
            get
            {
                return _previewsBonusList;
            }
            set
            {
                _previewsBonusList = value;
            }
        }
        
        private const string SCENES_ROOT_PATH = "Assets/Scenes/";
        private const string MINIBACKS_PATH = "Assets/Content/BonusContent/BonusContentScreen/windows/expedition/";
	}
}
