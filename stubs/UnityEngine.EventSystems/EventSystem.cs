// Stand-in for Unity's UnityEngine.EventSystems EventSystem and UIBehaviour (not the real package).
// There is no input module: the host or a test presses through Submit, Cancel, Move, Click and Hover,
// which send the events an input module would send for a player's presses.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components: the engine's messages as overridable methods.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    /// <summary>
    /// Keeps the selected UI object and sends OnDeselect/OnSelect when it changes. The first enabled
    /// event system is the current one.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        GameObject selected;
        GameObject hovered;
        bool selecting;

        public static EventSystem current
        {
            get
            {
                enabledSystems.RemoveAll(s => !s);
                return enabledSystems.Count > 0 ? enabledSystems[0] : null;
            }
            set
            {
                if (enabledSystems.Remove(value)) enabledSystems.Insert(0, value);
            }
        }

        /// <summary>Whether Submit, Cancel and Move are passed on.</summary>
        public bool sendNavigationEvents { get; set; } = true;
        public GameObject currentSelectedGameObject => selected;
        public bool alreadySelecting => selecting;

        protected override void OnEnable()
        {
            base.OnEnable();
            enabledSystems.Add(this);
        }

        protected override void OnDisable()
        {
            enabledSystems.Remove(this);
            base.OnDisable();
        }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        /// <summary>Deselects the old object (IDeselectHandler), then selects the new one (ISelectHandler).</summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (selecting)
            {
                Debug.LogError("Attempting to select " + selected + " while already selecting an object.");
                return;
            }
            selecting = true;
            if (selected != this.selected)
            {
                ExecuteEvents.Execute(this.selected, pointer, ExecuteEvents.deselectHandler);
                this.selected = selected;
                ExecuteEvents.Execute(selected, pointer, ExecuteEvents.selectHandler);
            }
            selecting = false;
        }

        // ---- presses, as an input module would send them ----

        /// <summary>The submit button: ISubmitHandler on the selected object.</summary>
        public void Submit()
        {
            if (sendNavigationEvents) ExecuteEvents.Execute(selected, new BaseEventData(this), ExecuteEvents.submitHandler);
        }

        /// <summary>The cancel button: ICancelHandler on the selected object.</summary>
        public void Cancel()
        {
            if (sendNavigationEvents) ExecuteEvents.Execute(selected, new BaseEventData(this), ExecuteEvents.cancelHandler);
        }

        /// <summary>A direction press: IMoveHandler on the selected object (a Selectable then moves the selection to its neighbour).</summary>
        public void Move(MoveDirection dir)
        {
            if (!sendNavigationEvents || dir == MoveDirection.None) return;
            var v = dir == MoveDirection.Left ? Vector2.left : dir == MoveDirection.Right ? Vector2.right : dir == MoveDirection.Up ? Vector2.up : Vector2.down;
            var data = new AxisEventData(this) { moveDir = dir, moveVector = v };
            ExecuteEvents.Execute(selected, data, ExecuteEvents.moveHandler);
        }

        /// <summary>
        /// A left click on the target at Input.mousePosition: a press on something that is not the
        /// selection clears it, then pointer down (a Selectable selects itself), pointer up and click
        /// go to the first handler up the hierarchy.
        /// </summary>
        public void Click(GameObject target)
        {
            if (target == null) return;
            var data = new PointerEventData(this) { position = Input.mousePosition, button = PointerEventData.InputButton.Left };
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(target) != selected) SetSelectedGameObject(null, data);
            var pressed = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
            var clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
            if (pressed == null) pressed = clickHandler;
            data.pointerPress = pressed;
            ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerUpHandler);
            if (pressed != null && pressed == clickHandler) ExecuteEvents.Execute(pressed, data, ExecuteEvents.pointerClickHandler);
        }

        /// <summary>
        /// Moves the pointer onto the target (null: off every object): pointer exit goes to the old
        /// object and its parents, pointer enter to the new one and its parents, below their common parent.
        /// </summary>
        public void Hover(GameObject target)
        {
            if (target == hovered) return;
            var data = new PointerEventData(this) { position = Input.mousePosition };
            var common = CommonRoot(hovered, target);
            for (var t = hovered != null ? hovered.transform : null; t != null && t != common; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
            hovered = target;
            for (var t = target != null ? target.transform : null; t != null && t != common; t = t.parent)
                ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
        }

        static Transform CommonRoot(GameObject a, GameObject b)
        {
            if (a == null || b == null) return null;
            for (var t = a.transform; t != null; t = t.parent)
                if (b.transform.IsChildOf(t)) return t;
            return null;
        }
    }
}
