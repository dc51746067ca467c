// Stand-in for Unity's Input System package (not the real package): input actions, action maps and
// action assets. Nothing reads a device; a caller (the host or a test) presses an action with
// Press/Release, which at once hands its started/performed/canceled callback contexts to every
// enabled PlayerInput that uses the action's asset.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public class InputAction
    {
        object value;

        public string name { get; }
        public InputActionMap actionMap { get; internal set; }
        public InputActionPhase phase { get; private set; } = InputActionPhase.Waiting;

        public InputAction(string name = null) { this.name = name; }

        /// <summary>Host side: presses a button action (value 1).</summary>
        public void Press() => Set(1f);

        /// <summary>Host side: presses a button or trigger action to a value.</summary>
        public void Press(float amount) => Set(amount);

        /// <summary>Host side: moves a stick or the arrow keys to a direction (held until Release).</summary>
        public void Press(Vector2 direction) => Set(direction);

        // The first press raises started then performed; a new value while held raises performed again.
        void Set(object newValue)
        {
            bool wasHeld = phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
            value = newValue;
            if (!wasHeld)
            {
                phase = InputActionPhase.Started;
                Raise();
            }
            phase = InputActionPhase.Performed;
            Raise();
        }

        /// <summary>Host side: lets the action go; raises canceled with a default value.</summary>
        public void Release()
        {
            if (phase != InputActionPhase.Started && phase != InputActionPhase.Performed) return;
            value = null;
            phase = InputActionPhase.Canceled;
            Raise();
            phase = InputActionPhase.Waiting;
        }

        void Raise()
        {
            var context = new CallbackContext(this, phase, value);
            var asset = actionMap?.asset;
            if (asset == null) return;
            foreach (var playerInput in PlayerInput.all.ToArray())
                if (playerInput.actions == asset) playerInput.Dispatch(context);
        }

        /// <summary>What a callback receives: the action, the phase it is in and the value it had.</summary>
        public struct CallbackContext
        {
            readonly object value;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                this.action = action;
                this.phase = phase;
                this.value = value;
            }

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            /// <summary>The value pressed (default when released or of another type).</summary>
            public TValue ReadValue<TValue>() => value is TValue v ? v : default;
        }
    }

    /// <summary>A named group of actions ("Player", "UI").</summary>
    public class InputActionMap
    {
        readonly List<InputAction> actionList = new List<InputAction>();

        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => actionList;

        public InputActionMap(string name = null) { this.name = name; }

        public InputAction AddAction(string actionName)
        {
            var action = new InputAction(actionName) { actionMap = this };
            actionList.Add(action);
            return action;
        }

        public InputAction FindAction(string actionName) =>
            actionList.FirstOrDefault(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));

        public InputAction this[string actionName] =>
            FindAction(actionName) ?? throw new KeyNotFoundException("No action '" + actionName + "' in map '" + name + "'");
    }

    /// <summary>The actions asset a PlayerInput uses: its maps of actions.</summary>
    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();

        public InputActionMap AddActionMap(string mapName)
        {
            var map = new InputActionMap(mapName) { asset = this };
            maps.Add(map);
            return map;
        }

        public InputActionMap FindActionMap(string mapName) =>
            maps.FirstOrDefault(m => string.Equals(m.name, mapName, StringComparison.OrdinalIgnoreCase));

        /// <summary>Finds "Map/Action", or "Action" in any map.</summary>
        public InputAction FindAction(string actionNameOrPath)
        {
            int slash = actionNameOrPath.IndexOf('/');
            if (slash >= 0) return FindActionMap(actionNameOrPath.Substring(0, slash))?.FindAction(actionNameOrPath.Substring(slash + 1));
            return maps.Select(m => m.FindAction(actionNameOrPath)).FirstOrDefault(a => a != null);
        }

        public InputAction this[string actionNameOrPath] =>
            FindAction(actionNameOrPath) ?? throw new KeyNotFoundException("No action '" + actionNameOrPath + "'");
    }
}
