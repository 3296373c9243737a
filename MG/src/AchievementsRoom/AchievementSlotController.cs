using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using Random = UnityEngine.Random;

namespace AchievementsRoom
{
/// <summary>
/// One achievement badge. It shows the earned look and opens the popup on hover.
/// </summary>
public class AchievementSlotController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField]
	private ACHIEVEMENTTYPE _achievementID;

	[SerializeField]
	private AchievementSlotController _achievementToBeReplaced;

	[SerializeField]
	private List<SpriteRenderer> _sprites = new List<SpriteRenderer>();

	[SerializeField]
	private List<GameObject> _objectsToTurnOffWhenReplaced; //доп. объекты, которые нужно выключить при замене, но не выключать, если место пустует (напр., анимация осознанного достижения)
	
	[SerializeField]
	private GameObject _effectsAndAnimation;
	
	private AchievementsPopupWindow _popup;
	private PointerEnterHandler _focus;
	private Animator _animator;

	public ACHIEVEMENTTYPE AchievementID
	{
		get => _achievementID;
		set => _achievementID = value;
	}

	public AchievementSlotController AchievementToBeReplaced
	{
		get => _achievementToBeReplaced;
		set => _achievementToBeReplaced = value;
	}

	public AchievementsPopupWindow Popup
	{
		get => _popup;
		set => _popup = value;
	}

	public List<SpriteRenderer> Sprites
	{
		get => _sprites;
		set => _sprites = value;
	}

	public List<GameObject> ObjectsToTurnOffWhenReplaced
	{
		get => _objectsToTurnOffWhenReplaced;
		set => _objectsToTurnOffWhenReplaced = value;
	}

	/// <summary>
	/// Must be called before SetEarned or PlayAnimation, which use _focus and _animator.
	/// </summary>
	public void Init()
	{
		_focus = GetComponent<PointerEnterHandler>();//наводка мыши делается на этот объект, нужно запомнить для выставления ссылки на попап при его кэшировании
		_animator = GetComponent<Animator>();
	}

	/// <summary>
	/// toSetReplaced also turns off the extra objects. An empty slot keeps them, e.g. the
	/// earned-achievement animation.
	/// </summary>
	public void SetEarned(bool toSetReplaced = false)
	{
		if (_effectsAndAnimation)
		{
			_effectsAndAnimation.SetActive(true);
		}
		foreach (var sprite in _sprites)
		{
			if (sprite.gameObject.activeSelf is false)
			{
				sprite.gameObject.SetActive(true);//иконки достижений могут быть выключены (если это значок замещённого)
			}
			sprite.enabled = true;
			// Sets the same tint on every icon, whatever color it had before.
			sprite.color = new Color32(255,255,225,255);
		}
		
		if (toSetReplaced && _objectsToTurnOffWhenReplaced != null)
		{
			foreach (var obj in _objectsToTurnOffWhenReplaced)
			{
				obj.SetActive(false);
			}
		}
		// Clears the focus object on this slot's PointerEnterHandler.
		_focus.FocusObject = null;
	}

	public void PlayAnimation()
	{
		// Resets the trigger before setting it, so a trigger still pending from an earlier call
		// doesn't carry over.
		_animator.ResetTrigger("NewlyFound");
		_animator.SetTrigger("NewlyFound");
		// Stores Seen under the achievement's numeric id right after the animation starts, and saves
		// at once.
		SaverAdapter.CommonPlayerSetInt($"Achievement_{(int) _achievementID}",(int)AchievementState.Seen);
		SaverAdapter.Save();
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		// Looks up the name and description by achievement id each time the pointer enters.
		AchievementData dataToShow = AchievementsController.Instance.Container[_achievementID];
		_popup.Show(dataToShow.Name, dataToShow.Description);
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		_popup.Hide();
	}
}
}
