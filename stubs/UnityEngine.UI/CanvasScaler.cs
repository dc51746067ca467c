// Stand-in for Unity's UnityEngine.UI CanvasScaler (not the real package): a constant scale factor,
// passed on to the Canvas on the same object.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        [SerializeField] float m_ScaleFactor = 1f;

        /// <summary>The canvas's scale; it is applied to the Canvas at once.</summary>
        public float scaleFactor
        {
            get => m_ScaleFactor;
            set
            {
                m_ScaleFactor = Mathf.Max(0.01f, value);
                Apply();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            Apply();
        }

        void Apply()
        {
            var canvas = GetComponent<Canvas>();
            if (canvas != null && isActiveAndEnabled) canvas.scaleFactor = m_ScaleFactor;
        }
    }
}
