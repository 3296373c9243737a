/*
 * Gets strings from the Unity Localization string tables. A missing table or entry makes
 * GetLocalizedString return "NOT FOUND!" and log a warning.
 */
using UnityEngine;
using UnityEngine.Localization.Settings;
public class LocalizationController
{
	public static string GetLocalizedString(string tableName, string stringID)
	{
		return CheckLocalizedString(tableName, stringID, true)
			? LocalizationSettings.StringDatabase.GetLocalizedString(tableName, stringID)
			: "NOT FOUND!";
	}

	/// <summary>
	/// Reports false for a table that cannot be found and for an entry missing from a table,
	/// logging a different warning in each case when asked to.
	/// </summary>
	public static bool CheckLocalizedString(string tableName, string stringID, bool isWithDebugMessages)
	{
		var _stringTable = LocalizationSettings.StringDatabase.GetTable(tableName);
		if (_stringTable != null)
		{
			if (_stringTable.GetEntry(stringID) != null)
			{
				return true;
			}

			if (isWithDebugMessages)
			{
				Debug.LogWarning("Localization string '" + stringID + "' not found in table '" + tableName + "'!");
			}

			return false;
		}

		if (isWithDebugMessages)
		{
			Debug.LogWarning("Localization table '" + tableName + "' not found!");
		}

		return false;
	}
}
