using UnityEngine;
using TMPro;

[ExecuteInEditMode]
public class UITextSkewer : MonoBehaviour
{
    private TMP_Text m_TextComponent;

    public Vector3 skewDirection;

    void Awake()
    {
        m_TextComponent = gameObject.GetComponent<TMP_Text>();
    }

    void OnEnable()
    {
        ApplyShear();
    }

    /// <summary>
    /// Forces a fresh mesh, then moves each vertex by skewDirection times its y, so vertices
    /// farther from the baseline shift more, e.g. y 10 with skew (0.2,0,0) moves 2 units in x.
    /// </summary>
    public void ApplyShear()
    {
        m_TextComponent.havePropertiesChanged = true; // Need to force the TextMeshPro Object to be updated.
        m_TextComponent.ForceMeshUpdate(); // Generate the mesh and populate the textInfo with data we can use and manipulate.

        TMP_TextInfo textInfo = m_TextComponent.textInfo;

        // Empty text leaves the mesh untouched.
        if (textInfo.characterCount == 0) return;

        for (int i = 0; i < textInfo.meshInfo.Length; i++)
        {
            TMP_MeshInfo meshInfo = textInfo.meshInfo[i];

            // Apply shear to the mesh.
            for (int j = 0; j < meshInfo.vertices.Length; j++)
            {
                meshInfo.vertices[j] += skewDirection * meshInfo.vertices[j].y;
            }
        }

        // Push changes into meshes
        m_TextComponent.UpdateVertexData();
    }
}
