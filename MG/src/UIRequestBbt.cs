/*
 * A UI request carrying a key, a table, an on or off state and a voice flag under its request
 * name.
 */
using UnityEngine;

public class UIRequestBbt : UIRequest
{
    public string Key;
    public string Table;
    public bool State;
    public bool IsVoiceBbt;
    public UIRequestBbt(string requestName, string key, string table, bool state, bool isVoiceBbt) : base(requestName)
    {
        Key = key;
        Table = table;
        State = state;
        IsVoiceBbt = isVoiceBbt;
    }
}
