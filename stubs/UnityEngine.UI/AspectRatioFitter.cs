// Stand-in for Unity's UnityEngine.UI AspectRatioFitter (not the real package): holds the width/height
// ratio that the game sets; no layout pass resizes the rect here.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class AspectRatioFitter : UIBehaviour
    {
        [SerializeField] float m_AspectRatio = 1f;

        /// <summary>Width divided by height, e.g. 1.777 for 16:9.</summary>
        public float aspectRatio { get => m_AspectRatio; set => m_AspectRatio = value; }
    }
}
