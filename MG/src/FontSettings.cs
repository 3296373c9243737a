/*
 * Asset, created from the FontSettings menu, that groups a TextMeshPro font, four named colours
 * and a Vector4 field size. Each value is serialized so it can be edited in the Inspector, and
 * each has a public read/write property.
 */
using TMPro;
using UnityEngine;
using Sirenix.OdinInspector;

[CreateAssetMenu(fileName = "NewFontSettings", menuName = "FontSettings")]
public class FontSettings : ScriptableObject
{
    [SerializeField] private TMP_FontAsset _font;

    [SerializeField] private Color _defaultColor;
    [SerializeField] private Color _lockColor;
    [SerializeField] private Color _completeColor;
    [SerializeField] private Color _activeColor;
    
    /// <summary>
    /// Vector4 stores four floats as one serialized value; this class does not interpret the
    /// components itself.
    /// </summary>
    [SerializeField] private Vector4 _fieldSize;

    public TMP_FontAsset Font 
    { 
        get => _font; 
        set => _font = value; 
    }

    public Color DefaultColor 
    { 
        get => _defaultColor; 
        set => _defaultColor = value; 
    }
    public Color LockColor 
    { 
        get => _lockColor; 
        set => _lockColor = value; 
    }
    public Color CompleteColor 
    { 
        get => _completeColor; 
        set => _completeColor = value; 
    }
    public Color ActiveColor 
    { 
        get => _activeColor; 
        set => _activeColor = value; 
    }

    public Vector4 FieldSize 
    { 
        get => _fieldSize; 
        set => _fieldSize = value; 
    }
}
