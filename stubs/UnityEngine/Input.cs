// Stand-in for the Unity engine, written from this project's callers.
using System;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem.Controls
{
    /// Press and Release (stand-in) set the pending state; InputSystem.Update applies it.
    public class ButtonControl
    {
        bool m_NextDown, m_PressedSinceApply;

        public bool isPressed { get; private set; }
        public bool wasPressedThisFrame { get; private set; }

        public void Press()
        {
            if (!m_NextDown) m_PressedSinceApply = true;
            m_NextDown = true;
        }

        public void Release() => m_NextDown = false;

        // A press and release between two updates still counts as pressed this frame.
        internal void Apply()
        {
            Set(m_NextDown, m_PressedSinceApply);
            m_PressedSinceApply = false;
        }

        internal void Set(bool down, bool hit)
        {
            isPressed = down;
            wasPressedThisFrame = hit;
        }
    }

    public class KeyControl : ButtonControl { }

    public class AnyKeyControl : ButtonControl { }
}

namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Holds only some keys, and their numbers differ from those of Unity's Key enum, so casts to
    /// int don't match Unity.
    /// </summary>
    public enum Key
    {
        None, Space, Enter, Tab, Backspace, Escape, LeftArrow, RightArrow, UpArrow, DownArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public class InputDevice { }

    public class Pointer : InputDevice { }

    public class Keyboard : InputDevice
    {
        readonly KeyControl[] m_Keys = new KeyControl[Enum.GetValues<Key>().Length];

        /// <summary>
        /// Always present here; Unity's Keyboard.current is null when no keyboard is connected.
        /// </summary>
        public static Keyboard current { get; } = new Keyboard();

        Keyboard()
        {
            for (int i = 0; i < m_Keys.Length; i++) m_Keys[i] = new KeyControl();
        }

        public KeyControl this[Key key] => m_Keys[(int)key];
        public AnyKeyControl anyKey { get; } = new AnyKeyControl();
        public KeyControl aKey => this[Key.A];
        public KeyControl dKey => this[Key.D];
        public KeyControl rKey => this[Key.R];
        public KeyControl sKey => this[Key.S];
        public KeyControl wKey => this[Key.W];
        public KeyControl digit1Key => this[Key.Digit1];
        public KeyControl digit2Key => this[Key.Digit2];
        public KeyControl digit3Key => this[Key.Digit3];
        public KeyControl numpad1Key => this[Key.Numpad1];
        public KeyControl numpad2Key => this[Key.Numpad2];
        public KeyControl numpad3Key => this[Key.Numpad3];
        public KeyControl upArrowKey => this[Key.UpArrow];
        public KeyControl downArrowKey => this[Key.DownArrow];
        public KeyControl leftArrowKey => this[Key.LeftArrow];
        public KeyControl rightArrowKey => this[Key.RightArrow];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl f1Key => this[Key.F1];

        /// Stand-in: the key goes down (or up) at the next InputSystem.Update.
        public void Press(Key key) => this[key].Press();
        public void Release(Key key) => this[key].Release();

        internal void Apply()
        {
            bool down = false, hit = false;
            foreach (KeyControl k in m_Keys)
            {
                k.Apply();
                down |= k.isPressed;
                hit |= k.wasPressedThisFrame;
            }
            // Any key counts as pressed only when no key was held before.
            anyKey.Set(down || hit, hit && !anyKey.isPressed);
        }
    }

    public class Mouse : Pointer
    {
        public static Mouse current { get; } = new Mouse();
        /// <summary>
        /// Only the left button exists here, with no position or other buttons as Unity's Mouse
        /// has.
        /// </summary>
        public ButtonControl leftButton { get; } = new ButtonControl();
    }

    public static class InputSystem
    {
        /// Called by the frame driver once per frame step, before Update.
        public static void Update()
        {
            Keyboard.current.Apply();
            Mouse.current.leftButton.Apply();
        }
    }
}
