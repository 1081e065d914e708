// Stand-in for Unity's Input System package (UnityEngine.InputSystem): actions read the same
// keyboard and mouse as UnityEngine.Input, through bindings the scene gives them.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        public readonly string name;
        readonly KeyCode positive, negative;
        readonly string mouseAxis;
        public bool enabled { get; private set; }

        /// <summary>A button, or an axis: positive minus negative.</summary>
        internal InputAction(string name, KeyCode positive, KeyCode negative = KeyCode.None)
        {
            this.name = name;
            this.positive = positive;
            this.negative = negative;
        }

        /// <summary>A mouse axis ("Mouse X" or "Mouse Y").</summary>
        internal InputAction(string name, string mouseAxis)
        {
            this.name = name;
            this.mouseAxis = mouseAxis;
        }

        public void Enable() => enabled = true;

        /// <summary>
        /// Only float works: any other T fails the cast with InvalidCastException, unlike the Input
        /// System, where ReadValue reads the control's own type, such as Vector2.
        /// </summary>
        public T ReadValue<T>() where T : struct
        {
            float value = !enabled ? 0f : mouseAxis != null ? Input.GetAxisRaw(mouseAxis)
                : (Input.GetKey(positive) ? 1f : 0f) - (negative != KeyCode.None && Input.GetKey(negative) ? 1f : 0f);
            return (T)(object)value;
        }

        public bool IsPressed() => ReadValue<float>() != 0f;
    }

    public class InputActionAsset : Object
    {
        readonly List<InputAction> actions;
        internal InputActionAsset(params InputAction[] actions) => this.actions = new List<InputAction>(actions);

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false) =>
            actions.Find(a => a.name == actionNameOrId)
            ?? (throwIfNotFound ? throw new ArgumentException("No action named '" + actionNameOrId + "'") : null);
    }

    public class KeyControl
    {
        readonly KeyCode key;
        internal KeyControl(KeyCode key) => this.key = key;
        public bool wasPressedThisFrame => Input.GetKeyDown(key);
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public KeyControl escapeKey { get; } = new KeyControl(KeyCode.Escape);
    }
}
