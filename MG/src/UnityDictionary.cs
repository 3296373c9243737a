using System;
using System.Collections.Generic;
using UnityEngine;

//Класс, создающий вспомогательные словари для создания оболочек, говорящих всратому Unity, что в них класть
public class CharactersInfoCreator : MonoBehaviour
{
    //Вспомогательные словари для инициализации реальных словарей из инспектора Unity, которые имеют удобный для глаза вид.
    [SerializeField]
    private CharacterInfoDictionary _traits;

	/// <summary>
	/// Maps a relationship enum name to its localization key.
	/// </summary>
	[SerializeField]
	private CharacterInfoDictionary _relationships;

	/// <summary>
	/// Entry order must follow the level order, because SetTextInWindow picks the name by position.
	/// </summary>
	[SerializeField]
	private CharacterInfoDictionary _characters;

	//Геттеры и сеттеры
	public CharacterInfoDictionary Traits { get => _traits; private set => _traits = value; }

	public CharacterInfoDictionary Relationships { get => _relationships; private set => _relationships = value; }

	public CharacterInfoDictionary Characters { get => _characters; private set => _characters = value; }

}

//Абстрактный класс Unity-совместимого словаря. Позволяет устанавливать словари в инспектор Unity.
//Ключи и значения в словаре должны быть серализоваными, так как Unity.
public abstract class UnitySerializedDictionary<TKey, TValue>
    : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
{
    [HideInInspector, SerializeField]
    protected List<TKey> keyData = new List<TKey>();

    [HideInInspector, SerializeField]
    protected List<TValue> valueData = new List<TValue>();

    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        // The dictionary is rebuilt from the lists. A repeated key keeps the last value, and extra
        // items in the longer list are dropped.
        this.Clear();

        for (int i = 0; i < this.keyData.Count && i < this.valueData.Count; i++)
        {
            this[this.keyData[i]] = this.valueData[i];
        }
    }

    /// <summary>
    /// Flattens the dictionary into two parallel lists, in the same order, that Unity can store.
    /// </summary>
    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
        keyData.Clear();
        valueData.Clear();

        foreach (var item in this)
        {
            this.keyData.Add(item.Key);
            this.valueData.Add(item.Value);
        }
    }
}

//Вспомогательный класс, не занимающий основную информацию - то, что хранит в себе словарь. Нужен только для того, чтобы дать Unity понять, как серелиализовать нужный объект. 
[Serializable]
public class CharacterTraitsDictionary : UnitySerializedDictionary<CHARACTERTRAITS, int>
{
	/// <summary>
	/// A parameterless constructor is kept so serializers can create the type.
	/// </summary>
	public CharacterTraitsDictionary() : base()
	{
		keyData = new List<CHARACTERTRAITS>();
		valueData = new List<int>();
	}

	public CharacterTraitsDictionary(int size) : base()
	{
		keyData = new List<CHARACTERTRAITS>(size);
		valueData = new List<int>(size);
	}
}

//Вспомогательный класс, не занимающий основную информацию - то, что хранит в себе словарь. Нужен только для того, чтобы дать Unity понять, как серелиализовать нужный объект. 
[Serializable]
public class CharacterRelationshipsDictionary : UnitySerializedDictionary<CHARACTERRELATIONSHIPS, int>
{
	public CharacterRelationshipsDictionary() : base()
	{
		keyData = new List<CHARACTERRELATIONSHIPS>();
		valueData = new List<int>();
	}

	public CharacterRelationshipsDictionary(int size) : base()
	{
		keyData = new List<CHARACTERRELATIONSHIPS>(size);
		valueData = new List<int>(size);
	}
}

//Вспомогательный класс, не занимающий основную информацию - то, что хранит в себе словарь. Нужен только для того, чтобы дать Unity понять, как серелиализовать нужный объект. 
[Serializable]
public class CharacterInfoDictionary : UnitySerializedDictionary<string, string>
{
	/// <summary>
	/// A parameterless constructor is kept so serializers can create the type.
	/// </summary>
	public CharacterInfoDictionary() : base()
	{
		keyData = new List<string>();
		valueData = new List<string>();
	}

	public CharacterInfoDictionary(int size) : base()
	{
		keyData = new List<string>(size);
		valueData = new List<string>(size);
	}
}
