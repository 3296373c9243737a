/*
 * A UI request carrying a single boolean parameter with its name.
 */
using UnityEngine;

public class UIRequestBool : UIRequest
{
    public bool BoolParam;
    public UIRequestBool(string requestName, bool boolParam) : base(requestName)
    {
        BoolParam = boolParam;
    }
}
