/*
 * Keeps a flat dictionary of string keys to values in memory and stores it as one line of JSON in
 * a file under the user's roaming AppData folder, in a subfolder for the company and product. Load
 * reads and parses that file. When no file exists it falls back to CreateNew, which stamps the
 * version and edition and then writes. An empty or unparsable file raises CorruptedSaveException
 * instead. All typed setters and getters go through SetValue and GetValue, which only change
 * memory, so nothing reaches disk until Save, DeleteAll or CreateNew runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using SaveSystem.Migration;
using UnityEngine;
using Version = SaveSystem.Migration.Version;

public class SaveFileController
{
    public const string VERSION_KEY = "save_version";
    public const string EDITION_KEY = "save_edition";

    private string _baseFolder;
    private string _projectFolder;
    private string _fileName;

    /// <summary>
    /// Values are held as plain objects; after a JSON load, numbers come back as Newtonsoft's own
    /// types (such as long or double), which is why the typed getters convert rather than cast.
    /// </summary>
    private Dictionary<string, object> _saveDictionary;

    public string FileName => _fileName;
    public Version Version => new Version(GetString(VERSION_KEY, "0.0.0.0"));
    /// <summary>
    /// A file without the edition key reports the edition that is running now, so the result never
    /// shows that the key is absent.
    /// </summary>
    public EditionType Edition => (EditionType) GetInt(EDITION_KEY, (int) EditionManager.Instance.CurrentEdition);

    /// <summary>
    /// Joins the user profile path with "/AppData/Roaming/", then the Unity company name and
    /// product name, separated by forward slashes.
    /// </summary>
    public static string GetSaveFolder()
    {
        return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/AppData/Roaming/" + Application.companyName + "/" + Application.productName;
    }

    public SaveFileController(string fileName)
    {
        // The folder is fixed here; every file operation joins it with the file name using "/".
        _projectFolder = GetSaveFolder();
        _fileName = fileName;
        _saveDictionary = new Dictionary<string, object>();
    }

    /// <summary>
    /// A missing file is not an error and produces a freshly written file; a CorruptedSaveException
    /// from TryLoad passes on to the caller.
    /// </summary>
    public void Load()
    {
        if (!TryLoad())
        {
            CreateNew();
        }
    }

    private bool TryLoad()
    {
        // Creating the folder here lets a later Save create the file without failing on a missing
        // directory.
        if (!Directory.Exists(_projectFolder))
        {
            Directory.CreateDirectory(_projectFolder);
        }

        var fileLocation = _projectFolder + "/" + FileName;

        if (!File.Exists(fileLocation))
        {
            return false;
        }

        var reader = new StreamReader(fileLocation);
        
        // Only the first line is read, which matches Save writing the whole dictionary as a single
        // line.
        var jsonString = reader.ReadLine();
        
        reader.Close();
        
        // ReadLine gives null for an empty file, so an empty file counts as corrupt.
        if (jsonString == null)
        {
            throw new CorruptedSaveException();
        }

        try
        {
            _saveDictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(jsonString);   
        }
        catch (Exception _)
        {
            throw new CorruptedSaveException();
        }
        
        return true;
    }

    public void CreateNew()
    {
        // The version and edition are written into the current dictionary without clearing other
        // keys, and then the whole dictionary is written out.
        UpdateVersion();
        UpdateEdition();
        Save();
    }

    /// <summary>
    /// Overwrites the whole file. Failures are logged and not thrown, so callers cannot tell
    /// whether the write succeeded.
    /// </summary>
    public void Save()
    {
        var fileLocation = _projectFolder + "/" + FileName;

        try
        {
            using (var sw = new StreamWriter(fileLocation))
            {
                sw.WriteLine(JsonConvert.SerializeObject(_saveDictionary));
                sw.Close();
            }
        }
        catch (Exception e)
        {
            Log.Error(Log.LogType.All, "Can't save file " + FileName + ". Cause " + e.Message);
        }
    }

    public void UpdateVersion()
    {
        SetString(VERSION_KEY, new Version(Application.version).ToString());
    }

    public void UpdateEdition()
    {
        SetInt(EDITION_KEY, (int) EditionManager.Instance.CurrentEdition);
    }

    public bool HasKey(string key)
    {
        if (key == null)
        {
            NullWarning();
            return false;
        }

        return _saveDictionary.ContainsKey(key);
    }

    /// <summary>
    /// Returns a copy, so callers can delete keys while looping over the result.
    /// </summary>
    public List<string> GetAllKeys()
    {
        return new List<string>(_saveDictionary.Keys);
    }

    /// <summary>
    /// Unlike DeleteKey, this writes the emptied dictionary to disk at once.
    /// </summary>
    public void DeleteAll()
    {
        _saveDictionary = new Dictionary<string, object>();
        Save();
    }

    /// <summary>
    /// Changes memory only. Deleting a key that is absent just logs a warning.
    /// </summary>
    public void DeleteKey(string key)
    {
        if (key == null)
        {
            NullWarning();
            return;
        }

        if (_saveDictionary.ContainsKey(key))
        {
            _saveDictionary.Remove(key);
        }
        else
        {
            Debug.LogWarning("Key \"" + key + "\" not found in save file \"" + FileName + "\"!");
        }
    }

    public void DeleteFile()
    {
        File.Delete(_projectFolder + "/" + FileName);
    }

    private void SetValue(string key, object value)
    {
        if (key == null)
        {
            NullWarning();
            return;
        }

        if (_saveDictionary.ContainsKey(key))
        {
            _saveDictionary[key] = value;
        }
        else
        {
            _saveDictionary.Add(key, value);
        }
    }

    /// <summary>
    /// Returns the stored object as it is, whatever its type; each typed getter below converts it.
    /// </summary>
    private object GetValue(string key, object defaultValue)
    {
        if (key == null)
        {
            NullWarning();
            return defaultValue;
        }
        
        if (_saveDictionary.TryGetValue(key, out var value))
        {
            return value;
        }

        return defaultValue;
    }

    public void SetString(string key, string value)
    {
        SetValue(key, value);
    }

    public string GetString(string key, string defaultValue)
    {
        // Convert.ToString turns a null default into an empty string.
        return Convert.ToString(GetValue(key, defaultValue));
    }

    public void SetInt(string key, int value)
    {
        SetValue(key, value);
    }

    public int GetInt(string key, int defaultValue)
    {
        // A stored long from JSON converts normally; a value outside int range or a non-numeric
        // string throws.
        return Convert.ToInt32(GetValue(key, defaultValue));
    }

    public void SetFloat(string key, float value)
    {
        SetValue(key, value);
    }

    public float GetFloat(string key, float defaultValue)
    {
        // A double read from JSON is narrowed to float here.
        return Convert.ToSingle(GetValue(key, defaultValue));
    }

    public void SetBool(string key, bool value)
    {
        SetValue(key, value);
    }

    public bool GetBool(string key, bool defaultValue)
    {
        return Convert.ToBoolean(GetValue(key, defaultValue));
    }

    private void NullWarning()
    {
        Debug.LogWarning(("Key is null!"));
    }
}
