// Stand-in for Unity's UnityEngine.UI selectables (not the real package): Selectable with its
// navigation (explicit neighbours, or the nearest selectable in the direction for the automatic,
// horizontal and vertical modes), Button, and Toggle/Slider by name. No visual transitions.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>How a Selectable finds its neighbours for up/down/left/right moves.</summary>
    [Serializable]
    public struct Navigation
    {
        [Flags]
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }

        public Mode mode { get; set; }
        public Selectable selectOnUp { get; set; }
        public Selectable selectOnDown { get; set; }
        public Selectable selectOnLeft { get; set; }
        public Selectable selectOnRight { get; set; }

        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }

    /// <summary>
    /// A UI element that can be selected through the EventSystem and moved away from with the
    /// direction keys. It is interactable only if every enclosing CanvasGroup is.
    /// </summary>
    public class Selectable : UIBehaviour, IMoveHandler, IPointerDownHandler, ISelectHandler, IDeselectHandler
    {
        static readonly List<Selectable> enabledSelectables = new List<Selectable>();

        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] bool m_Interactable = true;

        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }

        /// <summary>Turning it off while it is selected clears the selection.</summary>
        public bool interactable
        {
            get => m_Interactable;
            set
            {
                m_Interactable = value;
                var es = EventSystem.current;
                if (!value && es != null && es.currentSelectedGameObject == gameObject) es.SetSelectedGameObject(null);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!enabledSelectables.Contains(this)) enabledSelectables.Add(this);
        }

        protected override void OnDisable()
        {
            enabledSelectables.Remove(this);
            base.OnDisable();
        }

        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (var t = transform; t != null; t = t.parent)
                foreach (var group in t.GetComponents<CanvasGroup>())
                    if (group.enabled && !group.interactable) return false;
            return true;
        }

        /// <summary>Selects this object through the current EventSystem.</summary>
        public virtual void Select()
        {
            var es = EventSystem.current;
            if (es == null || es.alreadySelecting) return;
            es.SetSelectedGameObject(gameObject);
        }

        /// <summary>Selection changes show no transition here; subclasses may react.</summary>
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }

        /// <summary>A left press selects it, if it is interactable and navigable.</summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable() && m_Navigation.mode != Navigation.Mode.None && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }

        /// <summary>Selects the neighbour in the move's direction, if there is an active one.</summary>
        public virtual void OnMove(AxisEventData eventData)
        {
            Selectable next = null;
            switch (eventData.moveDir)
            {
                case MoveDirection.Right: next = FindSelectableOnRight(); break;
                case MoveDirection.Up: next = FindSelectableOnUp(); break;
                case MoveDirection.Left: next = FindSelectableOnLeft(); break;
                case MoveDirection.Down: next = FindSelectableOnDown(); break;
            }
            if (next != null && next.IsActive()) eventData.selectedObject = next.gameObject;
        }

        public virtual Selectable FindSelectableOnLeft() => Neighbour(m_Navigation.selectOnLeft, Navigation.Mode.Horizontal, new Vector3(-1f, 0f, 0f));
        public virtual Selectable FindSelectableOnRight() => Neighbour(m_Navigation.selectOnRight, Navigation.Mode.Horizontal, Vector3.right);
        public virtual Selectable FindSelectableOnUp() => Neighbour(m_Navigation.selectOnUp, Navigation.Mode.Vertical, Vector3.up);
        public virtual Selectable FindSelectableOnDown() => Neighbour(m_Navigation.selectOnDown, Navigation.Mode.Vertical, Vector3.down);

        Selectable Neighbour(Selectable explicitTarget, Navigation.Mode axis, Vector3 localDirection)
        {
            if (m_Navigation.mode == Navigation.Mode.Explicit) return explicitTarget;
            if ((m_Navigation.mode & axis) != 0) return FindSelectable(transform.rotation * localDirection);
            return null;
        }

        /// <summary>
        /// The interactable, navigable selectable that lies most directly and closely in the world
        /// direction, measured from this rect's edge to each candidate's centre; null if none lies ahead.
        /// </summary>
        public Selectable FindSelectable(Vector3 dir)
        {
            dir = dir.normalized;
            var from = transform.TransformPoint(EdgePoint(Quaternion.Inverse(transform.rotation) * dir));
            Selectable best = null;
            float bestScore = float.NegativeInfinity;
            enabledSelectables.RemoveAll(s => !s);
            foreach (var sel in enabledSelectables.ToArray())
            {
                if (sel == this || !sel.IsActive() || !sel.IsInteractable() || sel.m_Navigation.mode == Navigation.Mode.None) continue;
                var to = sel.transform.TransformPoint(sel.LocalCenter());
                var v = to - from;
                float dot = dir.x * v.x + dir.y * v.y + dir.z * v.z;
                if (dot <= 0f) continue;
                float score = dot / v.sqrMagnitude;
                if (score > bestScore) { bestScore = score; best = sel; }
            }
            return best;
        }

        Vector3 LocalCenter() => transform is RectTransform rt ? (Vector3)rt.rect.center : Vector3.zero;

        Vector3 EdgePoint(Vector3 localDir)
        {
            if (!(transform is RectTransform rt)) return Vector3.zero;
            var r = rt.rect;
            float m = Mathf.Max(Mathf.Abs(localDir.x), Mathf.Abs(localDir.y));
            if (m > 0f) localDir /= m;
            return new Vector3(r.center.x + localDir.x * r.width / 2f, r.center.y + localDir.y * r.height / 2f, 0f);
        }
    }

    /// <summary>A selectable that invokes onClick on a left click or a submit, when active and interactable.</summary>
    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }

        void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    /// <summary>An on/off selectable (only the type is used: VolumeChanger names it).</summary>
    public class Toggle : Selectable { }

    /// <summary>A value slider (only the type is used: VolumeChanger names it).</summary>
    public class Slider : Selectable { }
}
