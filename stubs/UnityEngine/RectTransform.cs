// Stand-in for the Unity engine's UI layout objects (not the real engine): RectTransform (anchors, pivot,
// size, offsets and world corners, with anchoredPosition kept in step with localPosition), Canvas and
// CanvasGroup. No layout pass runs; a rect follows its parent's rect when it is read.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A Transform laid out as a rectangle inside its parent's rectangle. anchoredPosition is the
    /// pivot's offset from the anchor point; changing a rect keeps the children's anchoredPositions.
    /// </summary>
    public class RectTransform : Transform
    {
        Vector2 anchorMinValue = new Vector2(0.5f, 0.5f);
        Vector2 anchorMaxValue = new Vector2(0.5f, 0.5f);
        Vector2 sizeDeltaValue = new Vector2(100f, 100f);
        Vector2 pivotValue = new Vector2(0.5f, 0.5f);

        public RectTransform() { }

        /// <summary>Copies the rect fields of another RectTransform (Instantiate uses it).</summary>
        internal void CopyRect(RectTransform other)
        {
            anchorMinValue = other.anchorMinValue;
            anchorMaxValue = other.anchorMaxValue;
            sizeDeltaValue = other.sizeDeltaValue;
            pivotValue = other.pivotValue;
        }

        public Vector2 anchorMin { get => anchorMinValue; set => ChangeRect(() => anchorMinValue = value); }
        public Vector2 anchorMax { get => anchorMaxValue; set => ChangeRect(() => anchorMaxValue = value); }
        public Vector2 sizeDelta { get => sizeDeltaValue; set => ChangeRect(() => sizeDeltaValue = value); }
        public Vector2 pivot { get => pivotValue; set => ChangeRect(() => pivotValue = value); }

        /// <summary>The rectangle in local space, round the pivot: e.g. size 100x50 with a centre pivot gives (-50, -25, 100, 50).</summary>
        public Rect rect
        {
            get
            {
                Vector2 size;
                var canvas = gameObject != null ? gameObject.GetComponent<Canvas>() : null;
                if (!(parent is RectTransform) && canvas != null)
                {
                    // A root canvas covers the screen, in canvas units.
                    float scale = canvas.scaleFactor == 0f ? 1f : canvas.scaleFactor;
                    size = new Vector2(Screen.width / scale, Screen.height / scale);
                }
                else
                {
                    var ps = ParentSize();
                    size = new Vector2(ps.x * (anchorMaxValue.x - anchorMinValue.x) + sizeDeltaValue.x,
                        ps.y * (anchorMaxValue.y - anchorMinValue.y) + sizeDeltaValue.y);
                }
                return new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
            }
        }

        /// <summary>The pivot's position relative to the anchor reference point (the anchors blended by the pivot).</summary>
        public Vector2 anchoredPosition
        {
            get
            {
                var r = AnchorReference();
                var lp = localPosition;
                return new Vector2(lp.x - r.x, lp.y - r.y);
            }
            set
            {
                var r = AnchorReference();
                localPosition = new Vector3(value.x + r.x, value.y + r.y, localPosition.z);
            }
        }

        /// <summary>The lower left corner's offset from the lower left anchor.</summary>
        public Vector2 offsetMin
        {
            get
            {
                var ap = anchoredPosition;
                return new Vector2(ap.x - sizeDeltaValue.x * pivotValue.x, ap.y - sizeDeltaValue.y * pivotValue.y);
            }
            set
            {
                var old = offsetMin;
                var d = new Vector2(value.x - old.x, value.y - old.y);
                var ap = anchoredPosition;
                sizeDelta = new Vector2(sizeDeltaValue.x - d.x, sizeDeltaValue.y - d.y);
                anchoredPosition = new Vector2(ap.x + d.x * (1f - pivotValue.x), ap.y + d.y * (1f - pivotValue.y));
            }
        }

        /// <summary>The upper right corner's offset from the upper right anchor.</summary>
        public Vector2 offsetMax
        {
            get
            {
                var ap = anchoredPosition;
                return new Vector2(ap.x + sizeDeltaValue.x * (1f - pivotValue.x), ap.y + sizeDeltaValue.y * (1f - pivotValue.y));
            }
            set
            {
                var old = offsetMax;
                var d = new Vector2(value.x - old.x, value.y - old.y);
                var ap = anchoredPosition;
                sizeDelta = new Vector2(sizeDeltaValue.x + d.x, sizeDeltaValue.y + d.y);
                anchoredPosition = new Vector2(ap.x + d.x * pivotValue.x, ap.y + d.y * pivotValue.y);
            }
        }

        /// <summary>Fills the array with the rect's corners in world space: bottom left, top left, top right, bottom right.</summary>
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin, 0f));
        }

        Vector2 ParentSize() => parent is RectTransform p ? p.rect.size : Vector2.zero;

        Vector2 AnchorReference()
        {
            if (!(parent is RectTransform p)) return Vector2.zero;
            var pr = p.rect;
            float ax = anchorMinValue.x + (anchorMaxValue.x - anchorMinValue.x) * pivotValue.x;
            float ay = anchorMinValue.y + (anchorMaxValue.y - anchorMinValue.y) * pivotValue.y;
            return new Vector2(pr.x + pr.width * ax, pr.y + pr.height * ay);
        }

        /// <summary>Applies a change to the rect's layout fields, keeping this and every descendant's anchoredPosition.</summary>
        void ChangeRect(Action change)
        {
            var kept = new List<(RectTransform rt, Vector2 pos)> { (this, anchoredPosition) };
            CollectDescendants(this, kept);
            change();
            foreach (var (rt, pos) in kept) rt.anchoredPosition = pos;
        }

        static void CollectDescendants(Transform t, List<(RectTransform, Vector2)> list)
        {
            foreach (var child in t.children)
            {
                if (child is RectTransform rt) list.Add((rt, rt.anchoredPosition));
                CollectDescendants(child, list);
            }
        }
    }

    /// <summary>A UI root. Its pixel rect is the screen; scaleFactor is what a CanvasScaler sets.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public float scaleFactor { get; set; } = 1f;
        public Rect pixelRect => new Rect(0f, 0f, Screen.width, Screen.height);
    }

    /// <summary>Alpha and interaction settings for a UI subtree: Selectables under a non-interactable group are not interactable.</summary>
    public sealed class CanvasGroup : Behaviour
    {
        float alphaValue = 1f;

        public float alpha { get => alphaValue; set => alphaValue = Mathf.Clamp01(value); }
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}
