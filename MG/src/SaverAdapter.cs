/*
 * Works as a lazily created singleton in front of two SaveFileController instances. One is the
 * shared "common.json", loaded when the singleton is built. The other is a per-player
 * "save{N}.json", loaded by LoadPlayerFile and passed through the migration step. Plain player
 * accessors prefix each key with a level mode and an underscore, so the same logical key is stored
 * separately for each mode. CommonPlayer accessors use the key unchanged in the player file, and
 * Common accessors go to the shared file. Player accessors need LoadPlayerFile first, and setters
 * only change memory until Save or CommonSave runs.
 */
using System.Collections.Generic;
using System.Linq;
using Map;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Rendering;

public class SaverAdapter
{
    private static SaverAdapter _instance;
    public static SaverAdapter Instance
    {
        get
        {
            // Created on first access of Instance, so the first access also loads the common file.
            if (_instance == null)
            {
                _instance = new SaverAdapter();
            }

            return _instance;
        }
    }
    
    private SaveFileController _commonFileManager;
    /// <summary>
    /// Null until LoadPlayerFile runs and again after DeletePlayerFile; every player accessor
    /// dereferences it.
    /// </summary>
    private SaveFileController _currentPlayerFileManager;

    /// <summary>
    /// The common file loads eagerly. If it is corrupt, TryLoad throws before replacing the empty
    /// dictionary, so CreateNew rewrites the file with only the version and edition.
    /// </summary>
    private SaverAdapter()
    {
        _commonFileManager = new SaveFileController("common.json");
        try
        {
            _commonFileManager.Load();
        }
        catch (CorruptedSaveException _)
        {
            Log.Warning(Log.LogType.All, "Common save file was corrupted!");
            _commonFileManager.CreateNew();
        }
    }

    //player

    public static void LoadPlayerFile(int playerNumber)
    {
        // Player number 2 opens "save2.json". The previous controller is replaced without saving,
        // so its unsaved in-memory changes are not written.
        Instance._currentPlayerFileManager = new SaveFileController($"save{playerNumber}.json");
        // Unlike the common file, a CorruptedSaveException here is not caught and passes on to the
        // caller.
        Instance._currentPlayerFileManager.Load();
        // Migration runs on the freshly loaded controller, before anything reads from it.
        SaveSystem.Migration.MigrationController.Migrate(Instance._currentPlayerFileManager);
        Log.Info(Log.LogType.Developer, $"Player file loaded {Instance._currentPlayerFileManager.FileName}");
    }

    public static bool IsPlayerFileLoaded()
    {
        return Instance._currentPlayerFileManager != null;
    }
    
    /// <summary>
    /// Removes every player key that starts with the mode name and "_", the same prefix the plain
    /// accessors add, and then writes the file. Deleting inside the loop works because GetAllKeys
    /// returns a copy.
    /// </summary>
    public void ClearLevelProgress(PlayerInfo.LevelMode level)
    {
        string prefix = level + "_";

        var keys = Instance._currentPlayerFileManager.GetAllKeys();
        foreach (var key in keys)
        {
            if (IsCorrectPrefixOfKey(key, prefix))
            {
                Instance._currentPlayerFileManager.DeleteKey(key);
            }
        }

        Instance._currentPlayerFileManager.Save();
        Log.Info(Log.LogType.Developer, $"Level progress cleared {Instance._currentPlayerFileManager.FileName}");
    }

    /// <summary>
    /// The save slot name comes from the common file under "saveSlot" plus the current player
    /// number, for example "saveSlot1" when currentPlayer is 1. The location's event list is read
    /// as JSON from the unprefixed player key "&lt;location&gt;_events". Nothing is written to disk
    /// here, and when the events key is absent nothing is deleted but the log line still appears.
    /// </summary>
    public static void ClearLocationSaves(string locationName, PlayerInfo.LevelMode? levelMode = null)
    {
        string saveSlot = CommonGetString("saveSlot" + CommonGetInt("currentPlayer", 0),"");
        var eventList = new List<string>();
        
        if (CommonPlayerHasKey(locationName + "_events"))
        {
            eventList = JsonConvert.DeserializeObject<List<string>>(CommonPlayerGetString(locationName + "_events", ""));
            // The loop steps 32 events at a time and deletes one block key per step. With 70
            // events, i is 0, 32 and 64, giving blocks 0, 1 and 2. It removes the mode-prefixed
            // "<slot>_<location><block>" and "<slot>_<location>_active_<block>".
            for (int i = 0; i < eventList.Count; i=i+32)
            { 
                if (HasKey(saveSlot + "_" + locationName + (i / 32), levelMode))
                {
                    DeleteKey(saveSlot + "_" + locationName + (i / 32), levelMode);                    
                }
                if (HasKey(saveSlot + "_" + locationName + "_active_" + (i / 32), levelMode))
                {
                    DeleteKey(saveSlot + "_" + locationName + "_active_" + (i / 32), levelMode);                    
                }
            }
        }
        
        Log.Info(Log.LogType.Developer, $"Location saves cleared {Instance._currentPlayerFileManager.FileName}");
    }
    
    
    public static void Save()
    {
        Instance._currentPlayerFileManager.Save();
    }
    
    public static void DeleteAll()
    {
        // The controller writes the emptied player file at once.
        Instance._currentPlayerFileManager.DeleteAll();
        Log.Info(Log.LogType.Developer, $"Deleted all keys from {Instance._currentPlayerFileManager.FileName}");
    }
    
    public static void DeletePlayerFile()
    {
        // Removes the file from disk but keeps the common file. Setting the field to null makes
        // IsPlayerFileLoaded false until the next LoadPlayerFile.
        Instance._currentPlayerFileManager.DeleteFile();
        Log.Info(Log.LogType.Developer, $"Player file deleted {Instance._currentPlayerFileManager.FileName}");
        Instance._currentPlayerFileManager = null;
    }
    
    /// <summary>
    /// A null mode means the mode stored in PlayerInfo.CurrentLevelMode at the moment of the call.
    /// </summary>
    private static PlayerInfo.LevelMode GetLevelMode(PlayerInfo.LevelMode? levelMode)
    {
        return levelMode ?? PlayerInfo.CurrentLevelMode;
    }

    public static void DeleteKey(string key, PlayerInfo.LevelMode? levelMode = null)
    {
        // With mode expedition, key "coins" becomes "expedition_coins"; all the plain player
        // accessors below build keys the same way.
        Instance._currentPlayerFileManager.DeleteKey($"{GetLevelMode(levelMode)}_{key}");
    }
    
    public static bool HasKey(string key, PlayerInfo.LevelMode? levelMode = null)
    {
        return Instance._currentPlayerFileManager.HasKey($"{GetLevelMode(levelMode)}_{key}");
    }

    public static void SetString(string key, string value, PlayerInfo.LevelMode? levelMode = null)
    {
        Instance._currentPlayerFileManager.SetString($"{GetLevelMode(levelMode)}_{key}", value);
    }
    
    public static string GetString(string key, string defaultValue = "", PlayerInfo.LevelMode? levelMode = null)
    {
        return Instance._currentPlayerFileManager.GetString($"{GetLevelMode(levelMode)}_{key}", defaultValue);
    }

    public static void SetInt(string key, int value, PlayerInfo.LevelMode? levelMode = null)
    {
        Instance._currentPlayerFileManager.SetInt($"{GetLevelMode(levelMode)}_{key}", value);
    }
    
    public static int GetInt(string key, int defaultValue = 0, PlayerInfo.LevelMode? levelMode = null)
    {
        return Instance._currentPlayerFileManager.GetInt($"{GetLevelMode(levelMode)}_{key}", defaultValue);
    }

    public static void SetFloat(string key, float value, PlayerInfo.LevelMode? levelMode = null)
    {
        Instance._currentPlayerFileManager.SetFloat($"{GetLevelMode(levelMode)}_{key}", value);
    }
    
    public static float GetFloat(string key, float defaultValue = 0, PlayerInfo.LevelMode? levelMode = null)
    {
        return Instance._currentPlayerFileManager.GetFloat($"{GetLevelMode(levelMode)}_{key}", defaultValue);
    }
    
    public static void SetBool(string key, bool value, PlayerInfo.LevelMode? levelMode = null)
    {
        Instance._currentPlayerFileManager.SetBool($"{GetLevelMode(levelMode)}_{key}", value);
    }
    
    public static bool GetBool(string key, bool defaultValue = false, PlayerInfo.LevelMode? levelMode = null)
    {
        return Instance._currentPlayerFileManager.GetBool($"{GetLevelMode(levelMode)}_{key}", defaultValue);
    }
    
     /// <summary>
     /// The CommonPlayer accessors skip the mode prefix, so their keys are shared by all level
     /// modes within one player file.
     /// </summary>
     public static void CommonPlayerDeleteKey(string key)
    {
        Instance._currentPlayerFileManager.DeleteKey($"{key}");
    }

    public static bool CommonPlayerHasKey(string key)
    {
        return Instance._currentPlayerFileManager.HasKey($"{key}");
    }

    public static void CommonPlayerSetString(string key, string value)
    {
        Instance._currentPlayerFileManager.SetString($"{key}", value);
    }    
    
    public static string CommonPlayerGetString(string key, string defaultValue = "")
    {
        return Instance._currentPlayerFileManager.GetString($"{key}", defaultValue);
    }

    public static void CommonPlayerSetInt(string key, int value)
    {
        Instance._currentPlayerFileManager.SetInt($"{key}", value);
    }
    
    public static int CommonPlayerGetInt(string key, int defaultValue = 0)
    {
        return Instance._currentPlayerFileManager.GetInt($"{key}", defaultValue);
    }

    public static void CommonPlayerSetFloat(string key, float value)
    {
        Instance._currentPlayerFileManager.SetFloat($"{key}", value);
    }
    
    public static float CommonPlayerGetFloat(string key, float defaultValue = 0)
    {
        return Instance._currentPlayerFileManager.GetFloat($"{key}", defaultValue);
    }
    
    public static void CommonPlayerSetBool(string key, bool value)
    {
        Instance._currentPlayerFileManager.SetBool($"{key}", value);
    }
    
    public static bool CommonPlayerGetBool(string key, bool defaultValue = false)
    {
        return Instance._currentPlayerFileManager.GetBool($"{key}", defaultValue);
    }
    
    //common
    
    public static void CommonSave()
    {
        // Writes only the shared file; player data needs Save.
        Instance._commonFileManager.Save();
    }

    public static void CommonDeleteAll()
    {
        // Clears the shared file and writes it at once.
        Instance._commonFileManager.DeleteAll();
    }
    
    public static void CommonDeleteKey(string key)
    {
        Instance._commonFileManager.DeleteKey($"{key}");
    }

    public static bool CommonHasKey(string key)
    {
        return Instance._commonFileManager.HasKey($"{key}");
    }

    public static void CommonSetString(string key, string value)
    {
        Instance._commonFileManager.SetString($"{key}", value);
    }    
    
    public static string CommonGetString(string key, string defaultValue = "")
    {
        return Instance._commonFileManager.GetString($"{key}", defaultValue);
    }

    public static void CommonSetInt(string key, int value)
    {
        Instance._commonFileManager.SetInt($"{key}", value);
    }
    
    public static int CommonGetInt(string key, int defaultValue = 0)
    {
        return Instance._commonFileManager.GetInt($"{key}", defaultValue);
    }

    public static void CommonSetFloat(string key, float value)
    {
        Instance._commonFileManager.SetFloat($"{key}", value);
    }
    
    public static float CommonGetFloat(string key, float defaultValue = 0)
    {
        return Instance._commonFileManager.GetFloat($"{key}", defaultValue);
    }
    
    public static void CommonSetBool(string key, bool value)
    {
        Instance._commonFileManager.SetBool($"{key}", value);
    }
    
    public static bool CommonGetBool(string key, bool defaultValue = false)
    {
        return Instance._commonFileManager.GetBool($"{key}", defaultValue);
    }

    private bool IsCorrectPrefixOfKey(string key, string prefix)
    {
        // The length check stops Substring from throwing on keys shorter than the prefix; the ==
        // comparison is case-sensitive.
        return key.Length >= prefix.Length && key.Substring(0, prefix.Length) == prefix;
    }
}
