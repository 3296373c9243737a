/*
 * Before the first scene loads, overrides in-memory values of existing Unity Localization string
 * entries with those found in an optional string.xml file. Each child of the XML root is matched
 * to a StringTable by its "name" attribute, and each child of that element supplies "id" and
 * "text" child elements. Entries are only overwritten, never added: unknown keys and unknown
 * tables are logged as errors and skipped. Any exception, for example an entry lacking an "id"
 * element, is caught and logged, and processing of the rest of the file stops there.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.AddressableAssets.ResourceLocators;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;

public class LocalizationFromXMLLoader
{
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    static private void OnBeforeSceneLoadRuntimeMethod()
    {
        // A relative path, so the file is looked up in the process's current working directory,
        // and without it the built-in strings stay as they are.
        if (File.Exists(pathXMLFile))
        {
            try
            {
                AsyncOperationHandle<IList<StringTable>> loadHandle = LocalizationSettings.StringDatabase.GetAllTables();
                // Blocks until all tables are loaded, so the lookups below can use
                // loadHandle.Result synchronously at startup.
                loadHandle.WaitForCompletion();

                XmlDocument xmlDocument = new XmlDocument();
                // With a null resolver, external DTDs and entities referenced by the file are not
                // fetched.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(pathXMLFile);

                XmlElement root = xmlDocument.DocumentElement;

                if (root != null)
                {
                    foreach (XmlElement stringTableNode in root.SelectNodes("*"))
                    {
                        string tableName = stringTableNode.GetAttribute("name");

                        StringTable stringTable = null;
                        foreach (var table in loadHandle.Result)
                        {
                            if (table.TableCollectionName == tableName)
                            {
                                stringTable = table;
                                break;
                            }
                        }

                        if (stringTable != null)
                        {
                            foreach (XmlElement keyNode in stringTableNode.SelectNodes("*"))
                            {
                                // SelectSingleNode returns null when the element is missing, which
                                // throws here and is handled by the catch below.
                                string key = keyNode.SelectSingleNode("id").InnerText;
                                string value = keyNode.SelectSingleNode("text").InnerText;

                                if (stringTable.GetEntry(key) != null)
                                {
                                    stringTable.GetEntry(key).Value = value;
                                }
                                else
                                {
                                    Debug.LogError("Not found key=\"" + key + "\"! Table \"" + tableName + "\", value \"" + value + "\"!");
                                }
                            }
                        }
                        else
                        {
                            Debug.LogError("Not found table \"" + tableName + "\"!");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogError("Load string.xml error: " + e);
            }
        }
    }

    private static string pathXMLFile = "string.xml";
}
