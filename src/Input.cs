using System;
using SharpDX.DirectInput;

namespace LanlaVan
{
    /// <summary>
    /// Keyboard through DirectInput. keyboardState holds the keys as Update last took them, so it
    /// is empty until the first Update.
    /// </summary>
    public class Input
    {
        private DirectInput directInput;
        private Keyboard keyboard;
        public KeyboardState keyboardState = new KeyboardState();

        public void Init(int screenWidth, int screenHeight, IntPtr windowHandle)
        {
            directInput = new DirectInput();
            keyboard = new Keyboard(directInput);
            keyboard.SetCooperativeLevel(windowHandle, CooperativeLevel.Foreground | CooperativeLevel.NonExclusive);
            keyboard.Acquire();
        }

        public void Update()
        {
            keyboardState = keyboard.GetCurrentState();
        }

        public bool IsEscapePressed()
        {
            return keyboardState.IsPressed(Key.Escape);
        }

        public void Shutdown()
        {
            keyboard.Unacquire();
            keyboard.Dispose();
            directInput.Dispose();
        }
    }
}
