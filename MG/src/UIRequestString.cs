/*
 * A UI request carrying a single string parameter with its name.
 */
using UnityEngine;



public class UIRequestString : UIRequest
{
    public string StringParam;
    public UIRequestString(string requestName, string stringParam) : base(requestName)
    {
        StringParam = stringParam;
    }
}
