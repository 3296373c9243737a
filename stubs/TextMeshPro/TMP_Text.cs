// Stand-in for TextMesh Pro (namespace TMPro); not its code. Text is held, not drawn; sizes are estimates.
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_FontAsset : ScriptableObject { }

    public struct TMP_MeshInfo
    {
        public Vector3[] vertices;
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { vertices = new Vector3[0] } };
    }

    public abstract class TMP_Text : MaskableGraphic
    {
        // Estimated glyph advance and line height, as fractions of the font size.
        const float CharWidth = 0.5f, LineHeight = 1.2f;

        [SerializeField] protected string m_text = "";
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] Vector4 m_margin;
        [SerializeField] TMP_FontAsset m_fontAsset;
        [NonSerialized] TMP_TextInfo m_textInfo;

        public virtual string text
        {
            get => m_text;
            set { if (m_text == value) return; m_text = value; havePropertiesChanged = true; }
        }

        public float alpha { get => color.a; set { var c = color; c.a = value; color = c; } }
        public float fontSize { get => m_fontSize; set { m_fontSize = value; havePropertiesChanged = true; } }
        public Vector4 margin { get => m_margin; set { m_margin = value; havePropertiesChanged = true; } }
        public TMP_FontAsset font { get => m_fontAsset; set { m_fontAsset = value; havePropertiesChanged = true; } }
        public bool havePropertiesChanged { get; set; }

        public TMP_TextInfo textInfo => m_textInfo ??= new TMP_TextInfo();

        // Shown text: rich-text tags removed, lines split at '\n'.
        string[] Lines => Regex.Replace(m_text ?? "", "<[^>]*>", "").Split('\n');

        public float preferredWidth
        {
            get { int longest = 0; foreach (var l in Lines) longest = Math.Max(longest, l.Length); return longest * m_fontSize * CharWidth + m_margin.x + m_margin.z; }
        }

        public float preferredHeight => Lines.Length * m_fontSize * LineHeight + m_margin.y + m_margin.w;

        /// <summary>Rebuilds textInfo: one quad (four vertices) a visible character, laid out line by line from the origin.</summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            var info = textInfo;
            var verts = new System.Collections.Generic.List<Vector3>();
            var lines = Lines;
            for (int row = 0; row < lines.Length; row++)
                for (int col = 0; col < lines[row].Length; col++)
                {
                    if (char.IsWhiteSpace(lines[row][col])) continue;
                    float x = col * m_fontSize * CharWidth, y = -row * m_fontSize * LineHeight;
                    float w = m_fontSize * CharWidth, h = m_fontSize;
                    verts.Add(new Vector3(x, y, 0)); verts.Add(new Vector3(x, y + h, 0));
                    verts.Add(new Vector3(x + w, y + h, 0)); verts.Add(new Vector3(x + w, y, 0));
                }
            info.characterCount = verts.Count / 4;
            info.meshInfo = new[] { new TMP_MeshInfo { vertices = verts.ToArray() } };
            havePropertiesChanged = false;
        }

        public void UpdateVertexData() { }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        [SerializeField] string m_Text = "";
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }

        public string text
        {
            get => m_Text;
            set { value ??= ""; if (m_Text == value) return; m_Text = value; m_OnValueChanged.Invoke(value); }
        }
    }
}
