/*
 * A serializable record of generic inspector fields whose meaning depends on Steptype; for example
 * ActionList reads a SAVEACTION step's Bool, String1 and String2. Two static lists sort step types
 * into logic steps and loading steps, queried through IsLogicStep and IsLoadingStep.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public class ActionStep
{
    /// <summary>
    /// Chooses how the other generic fields are interpreted by whatever consumes the step.
    /// </summary>
    public STEPTYPE Steptype;
    [SerializeField] private InventoryObjectData _invObj;
    [SerializeField] private GameObject _obj;
    [SerializeField] private bool _bool;
    [SerializeField] private bool _bool1;
    [SerializeField] private AudioClip _sound;
    [SerializeField] private int _int;
    [SerializeField] private string _string1;
    [SerializeField] private string _string2;
    [SerializeField] private Vector3 _positionVector;
    [SerializeField] private float _float1;
    [SerializeField] private float _float2;
    [SerializeField] private UnityEvent _event;
    
    /// <summary>
    /// Not marked SerializeField, so Unity does not save it; it starts false on each deserialized
    /// instance and is only runtime state.
    /// </summary>
    private bool isDone;

    public bool IsDone
    {
        get => isDone;
        set => isDone = value;
    }
    public InventoryObjectData InvObj
    {
        get => _invObj;
        set => _invObj = value;
    }
    public GameObject Obj
    {
        get => _obj;
        set => _obj = value;
    }
    public bool Bool
    {
        get => _bool;
        set => _bool = value;
    }
    public bool Bool1
    {
        get => _bool1;
        set => _bool1 = value;
    }
    public AudioClip Sound
    {
        get => _sound;
        set => _sound = value;
    }
    public int Int
    {
        get => _int;
        set => _int = value;
    }
    public string String1
    {
        get => _string1;
        set => _string1 = value;
    }
    public string String2
    {
        get => _string2;
        set => _string2 = value;
    }
    /// <summary>
    /// These three have private setters, so outside code can only read them; their values come from
    /// the inspector.
    /// </summary>
    public Vector3 PositionVector
    {
        get => _positionVector;
        private set => _positionVector = value;
    }
    public float Float1
    {
        get => _float1;
        private set => _float1 = value;
    }
    public float Float2
    {
        get => _float2;
        private set => _float2 = value;
    }
    public UnityEvent Event
    {
        get => _event;
        set => _event = value;
    }
    
    /// <summary>
    /// Static and shared by every ActionStep; IsLogicStep does a linear Contains over these four
    /// types.
    /// </summary>
    private static List<STEPTYPE> logicSteps = new List<STEPTYPE>()
    {
        STEPTYPE.ELSE,
        STEPTYPE.ELSEIF,
        STEPTYPE.IF,
        STEPTYPE.AND
    };

    /// <summary>
    /// Ten step types count as loading steps; any type not listed returns false from IsLoadingStep.
    /// </summary>
    private static List<STEPTYPE> loadingSteps = new List<STEPTYPE>()
    {
        STEPTYPE.REMOVEFROMLOCATION, 
        STEPTYPE.ADDTOINVENTORY,
        STEPTYPE.PUTONLOCATION,
        STEPTYPE.SETINPUT,
        STEPTYPE.PLAYANIMATION,
        STEPTYPE.PLAYSPINEANIMATION,
        STEPTYPE.ADDMULTITOINVENTORY,
        STEPTYPE.BLOCKLOCATION,
        STEPTYPE.CHANGESTATICANIM,
        STEPTYPE.SHOWCUTSCENE
    };

    /// <summary>
    /// True for IF, ELSEIF, ELSE and AND only.
    /// </summary>
    public bool IsLogicStep()
    {
        return logicSteps.Contains(Steptype);
    }
    
    public bool IsLoadingStep()
    {
        return loadingSteps.Contains(Steptype);
    }
}
