// Stand-in for the Unity engine (not Unity itself): the Input System devices the scripts read.
// A control that the host pressed reads wasPressedThisFrame during the next frame only.
namespace UnityEngine.InputSystem
{
    /// <summary>
    /// Mouse.current and Keyboard.current start as instances here, while the Input System gives
    /// null for them when no such device is connected.
    /// </summary>
    public class ButtonControl
    {
        internal int pressedFrame = -1;

        public bool wasPressedThisFrame => pressedFrame == Engine.frame;
    }

    public class KeyControl : ButtonControl
    {
    }

    public class Vector2Control
    {
        internal Vector2 value;

        public Vector2 ReadValue()
        {
            return value;
        }
    }

    public class Keyboard
    {
        public static Keyboard current { get; internal set; } = new Keyboard();

        public KeyControl eKey { get; } = new KeyControl();
        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl enterKey { get; } = new KeyControl();
        public KeyControl escapeKey { get; } = new KeyControl();
        public KeyControl digit1Key { get; } = new KeyControl();
        public KeyControl digit2Key { get; } = new KeyControl();
        public KeyControl digit3Key { get; } = new KeyControl();
        public KeyControl digit4Key { get; } = new KeyControl();
        public KeyControl numpad1Key { get; } = new KeyControl();
        public KeyControl numpad2Key { get; } = new KeyControl();
        public KeyControl numpad3Key { get; } = new KeyControl();
        public KeyControl numpad4Key { get; } = new KeyControl();
    }

    public class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();

        public ButtonControl leftButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
    }
}
