// Stand-in for the TextMesh Pro package (TMPro; not the real package): TMP_Text with its text and font
// asset, the UI and the world-space text components, and the font asset type. Nothing is rendered.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>A TextMesh Pro font asset (only its identity and name matter here).</summary>
    public class TMP_FontAsset : ScriptableObject { }

    /// <summary>Base of the TextMesh Pro texts: the string (rich-text tags included) and the font asset.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected TMP_FontAsset m_fontAsset;

        public virtual string text { get => m_text; set => m_text = value; }
        public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
    }

    /// <summary>A TextMesh Pro text on a UI canvas.</summary>
    public class TextMeshProUGUI : TMP_Text { }

    /// <summary>A TextMesh Pro text placed in the world.</summary>
    public class TextMeshPro : TMP_Text { }
}
