// Stand-in for InControl: keyboard bindings read UnityEngine.Input each frame; no gamepads are
// attached here, so InputManager.Devices stays empty and device bindings never fire.
// The enum numbers match the codes the game stores in its key-binding settings.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace InControl
{
    public enum Key
    {
        None = 0,
        Shift, Alt, Command, Control,
        LeftShift, LeftAlt, LeftCommand, LeftControl,
        RightShift, RightAlt, RightCommand, RightControl,
        Escape = 13,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Key0 = 26, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        A = 36, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Backquote = 62, Minus, Equals, Backspace, Tab, LeftBracket, RightBracket, Backslash,
        Semicolon, Quote, Return = 72, Comma, Period, Slash, Space = 76,
        Insert, Delete, Home, End, PageUp, PageDown,
        LeftArrow = 83, RightArrow, UpArrow, DownArrow,
    }

    public enum InputControlType
    {
        None = 0,
        LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, LeftStickButton,
        RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
        DPadUp = 11, DPadDown, DPadLeft, DPadRight,
        Action1 = 15, Action2, Action3, Action4,
        LeftTrigger = 19, RightTrigger, LeftBumper, RightBumper,
        Command = 23, Back, Start, Select, System, Options, Pause, Menu, Share, Home, View,
    }

    public interface IKeyboardProvider
    {
        bool GetKeyIsPressed(Key control);
    }

    /// <summary>Maps InControl keys onto UnityEngine.Input.</summary>
    internal sealed class UnityKeyboardProvider : IKeyboardProvider
    {
        public bool GetKeyIsPressed(Key control) => Check(control, UnityEngine.Input.GetKey);
        internal static bool WasPressed(Key control) => Check(control, UnityEngine.Input.GetKeyDown);
        internal static bool WasReleased(Key control) => Check(control, UnityEngine.Input.GetKeyUp);

        private static bool Check(Key control, Func<KeyCode, bool> read)
        {
            switch (control)
            {
                case Key.None: return false;
                case Key.Shift: return Check(Key.LeftShift, read) || Check(Key.RightShift, read);
                case Key.Alt: return Check(Key.LeftAlt, read) || Check(Key.RightAlt, read);
                case Key.Command: return Check(Key.LeftCommand, read) || Check(Key.RightCommand, read);
                case Key.Control: return Check(Key.LeftControl, read) || Check(Key.RightControl, read);
            }
            string name = control >= Key.Key0 && control <= Key.Key9 ? "Alpha" + (control - Key.Key0) : control.ToString();
            return Enum.TryParse(name, true, out KeyCode code) && read(code);
        }
    }

    public class InputControl
    {
        public bool IsPressed => false;
        public bool WasPressed => false;
        public bool WasReleased => false;
        public float Value => 0f;
    }

    public class InputDevice
    {
        private readonly Dictionary<InputControlType, InputControl> controls = new Dictionary<InputControlType, InputControl>();

        public string Name { get; protected set; } = "None";
        public int SortOrder { get; protected set; }

        public InputControl GetControl(InputControlType controlType)
        {
            if (!controls.TryGetValue(controlType, out var control)) controls[controlType] = control = new InputControl();
            return control;
        }

        public InputControl Action1 => GetControl(InputControlType.Action1);
        public InputControl Action2 => GetControl(InputControlType.Action2);
        public InputControl Action3 => GetControl(InputControlType.Action3);
        public InputControl Action4 => GetControl(InputControlType.Action4);
        public InputControl LeftBumper => GetControl(InputControlType.LeftBumper);

        public void Vibrate(float leftMotor, float rightMotor) { }
    }

    public static class InputManager
    {
        private static readonly List<InputDevice> devices = new List<InputDevice>();

        public static ReadOnlyCollection<InputDevice> Devices { get; } = devices.AsReadOnly();
        public static IKeyboardProvider KeyboardProvider { get; } = new UnityKeyboardProvider();
        public static event Action<InputDevice> OnDeviceAttached;
    }

    public abstract class BindingSource
    {
        public abstract string Name { get; }
        public abstract string DeviceName { get; }
        internal abstract bool IsPressed(InputDevice device);
        internal abstract bool WasPressed(InputDevice device);
        internal abstract bool WasReleased(InputDevice device);
    }

    public class KeyBindingSource : BindingSource
    {
        public Key Control { get; }
        public KeyBindingSource(Key control) { Control = control; }
        public override string Name => Control.ToString();
        public override string DeviceName => "Keyboard";
        internal override bool IsPressed(InputDevice device) => InputManager.KeyboardProvider.GetKeyIsPressed(Control);
        internal override bool WasPressed(InputDevice device) => UnityKeyboardProvider.WasPressed(Control);
        internal override bool WasReleased(InputDevice device) => UnityKeyboardProvider.WasReleased(Control);
    }

    public class DeviceBindingSource : BindingSource
    {
        public InputControlType Control { get; }
        public DeviceBindingSource(InputControlType control) { Control = control; }
        public override string Name => Control.ToString();
        public override string DeviceName => "Controller";
        internal override bool IsPressed(InputDevice device) => device != null && device.GetControl(Control).IsPressed;
        internal override bool WasPressed(InputDevice device) => device != null && device.GetControl(Control).WasPressed;
        internal override bool WasReleased(InputDevice device) => device != null && device.GetControl(Control).WasReleased;
    }

    public class BindingListenOptions
    {
        public uint MaxAllowedBindings;
        public Func<PlayerAction, BindingSource, bool> OnBindingFound;
        public Action<PlayerAction, BindingSource> OnBindingAdded;
    }

    public class PlayerAction
    {
        private readonly List<BindingSource> bindings = new List<BindingSource>();

        public string Name { get; }
        public PlayerActionSet Owner { get; }

        public PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            Owner = owner;
        }

        public void ClearBindings() { bindings.Clear(); }
        public void AddDefaultBinding(Key control) { bindings.Add(new KeyBindingSource(control)); }
        public void AddDefaultBinding(InputControlType control) { bindings.Add(new DeviceBindingSource(control)); }

        public bool IsPressed => bindings.Exists(b => b.IsPressed(Owner.Device));
        public bool WasPressed => bindings.Exists(b => b.WasPressed(Owner.Device));
        public bool WasReleased => !IsPressed && bindings.Exists(b => b.WasReleased(Owner.Device));
        public float Value => IsPressed ? 1f : 0f;
    }

    public abstract class PlayerActionSet
    {
        private readonly List<PlayerAction> actions = new List<PlayerAction>();

        protected PlayerActionSet() { Actions = actions.AsReadOnly(); }

        public InputDevice Device { get; set; }
        public ReadOnlyCollection<PlayerAction> Actions { get; }
        public BindingListenOptions ListenOptions { get; set; } = new BindingListenOptions();

        protected PlayerAction CreatePlayerAction(string name)
        {
            var action = new PlayerAction(name, this);
            actions.Add(action);
            return action;
        }
    }
}
