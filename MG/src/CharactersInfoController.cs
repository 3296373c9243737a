/*
 * Keeps each character's trait and relationship values, restores them from a saved JSON string and
 * fills the character info window. Awake runs Initialize, which sets the static Instance, takes
 * the CharactersInfoCreator on the same GameObject and passes this controller to the window. It
 * then runs Load, which replaces the inspector list with the saved list when the save key exists.
 * The window calls SetTextInWindow, which picks the character by the map's current level index and
 * turns keys into localized labels through the creator's dictionaries. Other code reads values
 * through GetValue and changes them through ChangeCharacterInfo, which saves at once.
 */
using GameSystems;
using Newtonsoft.Json;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

//Класс, контролирующий окно информации о персонажах.
public class CharactersInfoController : MonoBehaviour, IGameSystem
{
	public bool IsInitialized { get; private set; }

	public bool IsLoaded { get; private set; }
	public static CharactersInfoController Instance;
	private CharactersInfoCreator _charactersInfoCreator;
	[SerializeField]
	private CharacterInfoWindowController _windowController;

	[SerializeField]
	private List<CharacterController> _characters;

	/// <summary>
	/// Key under which the JSON of _characters is stored through SaverAdapter; load and save both
	/// use it.
	/// </summary>
	private const string SAVE_KEY = "charactersInfo";

	public void Initialize()
	{
		Instance = this;
		_charactersInfoCreator = GetComponent<CharactersInfoCreator>();
		_windowController.Init(this);
		IsInitialized = true;
	}

	public void Load()
	{
		LoadCharactersInfo();
		IsLoaded = true;
	}

	public void Unload()
	{
		// Only the flag is cleared; the loaded list stays in memory.
		IsLoaded = false;
	}

	private void Awake()
	{
		((IGameSystem)this).Initialize();
		((IGameSystem)this).Load();
	}

	//Загружает информацию о персонажах из сохранения, если она существует, и заполняет информацию в списке
	private void LoadCharactersInfo()
	{
		// Without a saved entry the list assigned in the inspector is kept; with one, the
		// deserialized list replaces it entirely.
		if (SaverAdapter.HasKey(SAVE_KEY))
			_characters = JsonConvert.DeserializeObject<List<CharacterController>>(SaverAdapter.GetString(SAVE_KEY, ""));
	}

	//Сохраняет информацию о персонажах
	private void SaveCharactersInfo()
	{
		SaverAdapter.SetString(SAVE_KEY, JsonConvert.SerializeObject(this._characters));
		SaverAdapter.Save();
	}

	//Метод, вызываемый извне для изменения информации о персонаже, который ищет персонажа по имени, а потом вызывает метод в этом классе, который уже ищет нужный показатель
	public void ChangeCharacterInfo(string characterName, string info, int number)
	{
		// Only the first character whose Name matches is changed and saved; if none matches,
		// nothing is changed and nothing is written.
		foreach (var character in _characters)
			if (character.Name == characterName)
			{
				character.FindAndChangeInfo(info, number);
				SaveCharactersInfo();
				return;
			}
	}

	//Метод, вызываемый из окна, который меняет информацию о персонаже, на кого тыкнули
	public void SetTextInWindow(TextMeshProUGUI characterName, Transform traits, Transform relationships, float traitSliderStep)
	{
		var num = Map.MapManager.Instance.CurrentLevelIndex;

		//Ставим имя персонажа в окне
		var currectNumberInList = 0;
		// The name is chosen by position: the dictionary entry whose enumeration position equals
		// the level index gives the localization key, so level 2 shows the third entry. The
		// dictionary order has to match the order of _characters.
		foreach (var character in _charactersInfoCreator.Characters)
		{
			if (currectNumberInList == num)
			{
				characterName.text = LocalizationController.GetLocalizedString("CharacterInfo", _charactersInfoCreator.Characters[character.Key]);
				break;
			}
			currectNumberInList++;
		}

		//Получаем персонажа, информацию о котором ставим в окно
		var character1 = _characters[num];
		RetrieveTraitsValuesFromDict(character1.TraitsValues);
		RetrieveRelationshipsValuesFromDict(character1.RelationshipsValues);

		// Child 0 of each panel holds the label texts and child 1 holds the bar rows; inactive
		// texts are included so hidden rows can be shown again.
		var traitTranstornForTexts = traits.GetChild(0);
		var traitsTextArray = traitTranstornForTexts.GetComponentsInChildren<TextMeshProUGUI>(true);
		var traitLineObject = traits.GetChild(1);
		var relationshipTranstornForTexts = relationships.GetChild(0);
		var relationshipsTextArray = relationshipTranstornForTexts.GetComponentsInChildren<TextMeshProUGUI>(true);
		var relationshipLineObject = relationships.GetChild(1);

		//Ставим информацию о признаках
		var currectNumber = 0;
		foreach (var trait in character1.TraitsValues)
		{
			// Trait keys are turned into strings to find a localization key in the creator's
			// Traits dictionary; the panel needs at least as many texts and bar rows as the
			// character has traits.
			traitsTextArray[currectNumber].text = LocalizationController.GetLocalizedString("CharacterInfo", _charactersInfoCreator.Traits[trait.Key.ToString()]);
			traitsTextArray[currectNumber].gameObject.SetActive(true);
			SetTraitProgressBar(traitLineObject.GetChild(currectNumber), trait.Value, traitSliderStep);
			currectNumber++;
		}

		//Ставим информацию о взаимоотношениях
		currectNumber = 0;
		foreach (var relationship in character1.RelationshipsValues)
		{
			relationshipsTextArray[currectNumber].text = LocalizationController.GetLocalizedString("CharacterInfo", _charactersInfoCreator.Relationships[relationship.Key.ToString()]);
			relationshipsTextArray[currectNumber].gameObject.SetActive(true);
			SetRelationshipProgressBar(relationshipLineObject.GetChild(currectNumber), relationship.Value);
			currectNumber++;
		}

		//Скрываем лишние строки взаимоотношений
		var tLength = relationshipTranstornForTexts.childCount;
		// Relationship rows past the character's count are hidden: with 3 relationships and 5
		// rows, rows 3 and 4 are hidden.
		for (var i = currectNumber; i < tLength; i++)
		{
			relationshipTranstornForTexts.GetChild(i).gameObject.SetActive(false);
			relationshipLineObject.GetChild(i).gameObject.SetActive(false);
		}
	}

	//Метод, устанавливающий строку прогресса
	private void SetTraitProgressBar(Transform traitBar, int currentValue, float traitSliderStep)
	{
		var barSlider = traitBar.GetChild(0).GetComponent<RectTransform>();
		var sliderDelta = barSlider.sizeDelta.x / 2;
		// Places the slider at value times step, shifted by half its width: value 3, step 20 and
		// width 40 give x = 80.
		barSlider.anchoredPosition = new Vector2(currentValue * traitSliderStep + sliderDelta, 0);
		traitBar.gameObject.SetActive(true);
	}

	//Метод, устанавливающий карточки прогресса
	private void SetRelationshipProgressBar(Transform relationshipBar, int currentValue)
	{
		var i = 0;
		// The first currentValue cards are shown and the rest hidden: value 3 with 5 cards shows
		// cards 0 to 2. currentValue must not exceed the card count.
		for (; i < currentValue; i++)
		{
			relationshipBar.GetChild(i).gameObject.SetActive(true);
		}

		for (var j = i; j < relationshipBar.childCount; j++)
		{
			relationshipBar.GetChild(j).gameObject.SetActive(false);
		}

		relationshipBar.gameObject.SetActive(true);
	}

	private int[] RetrieveTraitsValuesFromDict(CharacterTraitsDictionary dictionary)
	{
		var tmpArray = new int[dictionary.Count];
		var currectNumber = 0;
		foreach (var trait in dictionary)
		{
			tmpArray[currectNumber] = trait.Value;
			currectNumber++;
		}

		return tmpArray;
	}

	private int[] RetrieveRelationshipsValuesFromDict(CharacterRelationshipsDictionary dictionary)
	{
		var tmpArray = new int[dictionary.Count];
		var currectNumber = 0;
		foreach (var trait in dictionary)
		{
			tmpArray[currectNumber] = trait.Value;
			currectNumber++;
		}

		return tmpArray;
	}

	public int GetValue(CHARACTERNAMES name, CHARACTERRELATIONSHIPS relationship)
	{
		// If no character has this name, FindIndex returns -1 and the list indexer throws; the
		// dictionary lookup also throws if the key is absent.
		var index = this._characters.FindIndex(x => x.Name == name.ToString());
		return this._characters[index].RelationshipsValues[relationship];
	}

	public int GetValue(CHARACTERNAMES name, CHARACTERTRAITS trait)
	{
		var index = this._characters.FindIndex(x => x.Name == name.ToString());
		return this._characters[index].TraitsValues[trait];
	}
}
