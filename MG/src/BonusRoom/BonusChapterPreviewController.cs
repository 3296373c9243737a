/*
 * Runs the bonus-chapter card of the bonus room preview panel. While it is enabled, it swaps in
 * its own background, hides the side arrows and wires the select button. Selecting checks the game
 * edition and the bonus progress. It then either shows a message or switches to the initialization
 * scene in bonus mode.
 */
using UnityEngine;

namespace BonusRoom
{
	public class BonusChapterPreviewController : PreViewController
	{
		[SerializeField] private Sprite _backgroundImage;
		
		private void OnEnable()
		{
			_back.sprite = _backgroundImage;
			// Paired with RemoveAllListeners in OnDisable, so each enable adds exactly one Select
			// handler instead of stacking them.
			_selectButton.onClick.AddListener(() =>
			{
				Select();
			});
			_leftButton.gameObject.SetActive(false);
			_rightButton.gameObject.SetActive(false);
			_selectButtonText.text = LocalizationController.GetLocalizedString("Menu", "Play");
		}

		public override void Show()
		{
		}

		public override void Hide()
		{
		}

		public override void Select()
		{
			if (EditionManager.Instance.CurrentEdition == EditionType.CollectorsDemoEdition)
			{
				InterfaceController.Instance.OpenMessageWindow(
					LocalizationController.GetLocalizedString(
						"BonusRoom", "bonus_content_not_available"));
				return;
			}
			
			if (EditionManager.Instance.CurrentEdition == EditionType.CollectorsEdition 
			    && !PlayerInfo.IsBonusLevelAvailable)
			{
				InterfaceController.Instance.OpenMessageWindow(
					LocalizationController.GetLocalizedString(
						"BonusRoom", "bonus_chapter_not_available"));
				return;
			}
			
			// When the last recorded bonus event is already done, the player is asked first. Only
			// the confirmation callback clears bonus progress and restarts.
			if (PlayerInfo.Instance.IsEventDone(
				    PlayerInfo.Instance.LastLocationInBonusProgress,
				    PlayerInfo.Instance.LastEventInBonusProgress,
				    PlayerInfo.LevelMode.bonus))
			{
				InterfaceController.Instance.OpenMessageWindow(
					LocalizationController.GetLocalizedString("Menu", "playchoice_reset_after_complete"),
					false, () =>
						{
							ResetBonusGame();
							StartBonusGame();
						});
			}
			else
			{
				StartBonusGame();
			}
		}
		
		private void OnDisable()
		{
			// Undoes OnEnable, so the arrows are visible again and the buttons carry no listeners
			// once this card is turned off.
			_leftButton.gameObject.SetActive(true);
			_rightButton.gameObject.SetActive(true);
			_leftButton.onClick.RemoveAllListeners();
			_selectButton.onClick.RemoveAllListeners();
			_rightButton.onClick.RemoveAllListeners();
			_selectButtonText.text = "";
		}
		
		private void ResetBonusGame()
		{
			SaverAdapter.Instance.ClearLevelProgress(PlayerInfo.LevelMode.bonus);
		}

		private void StartBonusGame()
		{
			OptionsScript.OnGoToMainMenu?.Invoke();
			PlayerInfo.Instance.IsStoryMode = true;
			PlayerInfo.Instance.SetCurrentLevelMode(PlayerInfo.LevelMode.bonus);
			SceneTransition.SwitchToScene("InitializationScene");
		}
		
	}
}
