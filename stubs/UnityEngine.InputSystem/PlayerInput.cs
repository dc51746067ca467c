// Stand-in for Unity's Input System package (not the real package): the PlayerInput component in its
// "Invoke Unity Events" mode, and the input user it stands for. Each press of an action of its asset
// goes to the ActionEvents named after that action; control scheme switches raise InputUser.onChange.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.InputSystem.Users;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        static readonly List<PlayerInput> enabledInputs = new List<PlayerInput>();
        static int userCount;

        InputUser inputUser;
        string scheme;

        /// <summary>The enabled PlayerInputs.</summary>
        public static IReadOnlyList<PlayerInput> all
        {
            get
            {
                enabledInputs.RemoveAll(p => !p);
                return enabledInputs;
            }
        }

        public InputActionAsset actions { get; set; }
        /// <summary>The scheme to start in (for instance "Keyboard&amp;Mouse" or "Gamepad").</summary>
        public string defaultControlScheme { get; set; }
        /// <summary>The scheme switched to last, else the default one.</summary>
        public string currentControlScheme => scheme ?? defaultControlScheme;
        /// <summary>The callbacks per action, as the inspector wires them.</summary>
        public List<ActionEvent> actionEvents { get; } = new List<ActionEvent>();

        public InputUser user
        {
            get
            {
                if (!inputUser.valid) inputUser = new InputUser(userCount++);
                return inputUser;
            }
        }

        void OnEnable()
        {
            if (!enabledInputs.Contains(this)) enabledInputs.Add(this);
        }

        void OnDisable() => enabledInputs.Remove(this);

        void OnDestroy() => enabledInputs.Remove(this);

        internal static void Reset() { enabledInputs.Clear(); userCount = 0; }

        /// <summary>Switches scheme (the host does this when the player picks up another device) and
        /// tells InputUser.onChange listeners.</summary>
        public bool SwitchCurrentControlScheme(string controlScheme, params InputDevice[] devices)
        {
            if (currentControlScheme == controlScheme) return true;
            scheme = controlScheme;
            foreach (var device in devices) device.MakeCurrent();
            InputUser.Notify(user, InputUserChange.ControlSchemeChanged, devices.Length > 0 ? devices[0] : null);
            return true;
        }

        internal void Dispatch(InputAction.CallbackContext context)
        {
            var action = context.action;
            string path = action.actionMap?.name + "/" + action.name;
            foreach (var actionEvent in actionEvents.ToArray())
            {
                if (string.Equals(actionEvent.actionName, action.name, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(actionEvent.actionName, path, StringComparison.OrdinalIgnoreCase))
                    actionEvent.Invoke(context);
            }
        }

        /// <summary>The UnityEvent fired for one action ("Move" or "Player/Move").</summary>
        [Serializable]
        public class ActionEvent : UnityEvent<InputAction.CallbackContext>
        {
            public string actionName { get; }

            public ActionEvent(string actionName) { this.actionName = actionName; }
        }
    }
}

namespace UnityEngine.InputSystem.Users
{
    public enum InputUserChange
    {
        Added,
        Removed,
        DevicePaired,
        DeviceUnpaired,
        ControlSchemeChanged,
        ControlsChanged,
    }

    /// <summary>A player as the input system sees it: the user of a PlayerInput.</summary>
    public struct InputUser
    {
        public int index { get; }
        internal bool valid { get; }

        internal InputUser(int index)
        {
            this.index = index;
            valid = true;
        }

        public static event Action<InputUser, InputUserChange, InputDevice> onChange;

        internal static void Notify(InputUser user, InputUserChange change, InputDevice device) => onChange?.Invoke(user, change, device);
        internal static void Reset() => onChange = null;
    }
}
