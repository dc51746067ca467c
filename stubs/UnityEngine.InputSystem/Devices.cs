// Stand-in for Unity's Input System package (not the real package): devices and their button controls.
// No hardware is read: a caller adds devices with InputSystem.AddDevice<T>() and presses their
// buttons with ButtonControl.Press/Release. The device added or pressed last is the current one.
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    /// <summary>One input on a device (a button here).</summary>
    public class InputControl
    {
        public string name { get; }
        public string shortDisplayName { get; }
        /// <summary>True for controls derived from other controls (such as "any key").</summary>
        public bool synthetic { get; }
        public InputDevice device { get; internal set; }

        internal InputControl(string name, string shortDisplayName, bool synthetic)
        {
            this.name = name;
            this.shortDisplayName = shortDisplayName;
            this.synthetic = synthetic;
        }
    }

    public class InputDevice : InputControl
    {
        readonly List<InputControl> controls = new List<InputControl>();

        public IReadOnlyList<InputControl> allControls => controls;

        protected InputDevice(string name) : base(name, name, false) { }

        protected ButtonControl AddButton(string controlName, string shortDisplay, bool isSynthetic = false)
        {
            var button = new ButtonControl(controlName, shortDisplay, isSynthetic) { device = this };
            controls.Add(button);
            return button;
        }

        /// <summary>Makes this the current device of its kind.</summary>
        public virtual void MakeCurrent() { }
    }

    public class Gamepad : InputDevice
    {
        public static Gamepad current { get; private set; }

        public ButtonControl buttonNorth { get; }
        public ButtonControl buttonSouth { get; }
        public ButtonControl buttonEast { get; }
        public ButtonControl buttonWest { get; }
        public ButtonControl startButton { get; }

        public Gamepad() : this("Gamepad", "Y", "A", "B", "X") { }

        /// <summary>The face buttons carry the names this kind of pad prints on them.</summary>
        protected Gamepad(string deviceName, string north, string south, string east, string west) : base(deviceName)
        {
            buttonNorth = AddButton("buttonNorth", north);
            buttonSouth = AddButton("buttonSouth", south);
            buttonEast = AddButton("buttonEast", east);
            buttonWest = AddButton("buttonWest", west);
            startButton = AddButton("start", "Start");
        }

        public override void MakeCurrent() => current = this;
        internal static void Forget(InputDevice device) { if (current == device) current = null; }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; private set; }

        /// <summary>Held while any key is held: the host presses it for "some key other than the bound ones".</summary>
        public ButtonControl anyKey { get; }

        public Keyboard() : base("Keyboard")
        {
            anyKey = AddButton("anyKey", "Any Key", true);
        }

        public override void MakeCurrent() => current = this;
        internal static void Forget(InputDevice device) { if (current == device) current = null; }
    }

    /// <summary>The devices present: the host adds a keyboard or a pad here.</summary>
    public static class InputSystem
    {
        static readonly List<InputDevice> deviceList = new List<InputDevice>();

        public static IReadOnlyList<InputDevice> devices => deviceList;

        public static TDevice AddDevice<TDevice>() where TDevice : InputDevice, new()
        {
            var device = new TDevice();
            deviceList.Add(device);
            device.MakeCurrent();
            return device;
        }

        public static void RemoveDevice(InputDevice device)
        {
            deviceList.Remove(device);
            Gamepad.Forget(device);
            Keyboard.Forget(device);
        }

        /// <summary>Forgets every device, PlayerInput and InputUser.onChange listener: a fresh start for a test.</summary>
        public static void Reset()
        {
            foreach (var device in deviceList.ToArray()) RemoveDevice(device);
            PlayerInput.Reset();
            Users.InputUser.Reset();
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        internal ButtonControl(string name, string shortDisplayName, bool synthetic)
            : base(name, shortDisplayName, synthetic) { }

        public bool isPressed { get; private set; }

        /// <summary>Host side: holds the button until Release, and makes its device the current one.</summary>
        public void Press()
        {
            isPressed = true;
            device?.MakeCurrent();
        }

        public void Release() => isPressed = false;
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    /// <summary>A PlayStation pad: its face buttons are named by shape.</summary>
    public class DualShockGamepad : Gamepad
    {
        public DualShockGamepad() : base("DualShockGamepad", "Triangle", "Cross", "Circle", "Square") { }
    }
}

namespace UnityEngine.InputSystem.XInput
{
    /// <summary>An Xbox pad.</summary>
    public class XInputController : Gamepad
    {
        public XInputController() : base("XInputController", "Y", "A", "B", "X") { }
    }
}
