/*
 * A UI request carrying one GameObject, such as a tutorial prefab.
 */
using UnityEngine;

public class UIRequestGO : UIRequest
{
    public GameObject GOparam;
    public UIRequestGO(string requestName, GameObject goParam) : base(requestName)
    {
        GOparam = goParam;
    }
}
