/*
 * A UI request carrying a list of strings; it stores the caller's list reference rather than a
 * copy.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIRequestListString : UIRequest
{
    public List<string> ListStringParam;
    public UIRequestListString(string requestName, List<string> listStringParam) : base(requestName)
    {
        ListStringParam = listStringParam;
    }
}
