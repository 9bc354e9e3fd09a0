// Stand-in for the engine's input system package (UnityEngine.InputSystem): the keys the
// scripts read, which a host presses by setting wasPressedThisFrame for one frame.
namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();

        public Controls.ButtonControl spaceKey { get; } = new Controls.ButtonControl();
        public Controls.ButtonControl anyKey { get; } = new Controls.ButtonControl();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        public bool wasPressedThisFrame { get; set; }
    }
}
