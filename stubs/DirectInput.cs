// Stand-in for SharpDX.DirectInput: the keyboard device is not rebuilt. The keyboard keeps the keys
// held in the window whose handle it is given, from that window's KeyDown and KeyUp events.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SharpDX.DirectInput
{
    /// <summary>The keys the program names, each mapped from the Windows Forms key of the same name.</summary>
    public enum Key { Escape, Left, Right, B, Q, W }

    [Flags] public enum CooperativeLevel { Foreground = 1, NonExclusive = 2 }

    public class DirectInput : IDisposable
    {
        public void Dispose() { }
    }

    public class KeyboardState
    {
        private readonly HashSet<Key> pressed;

        public KeyboardState() : this(new Key[0]) { }

        internal KeyboardState(IEnumerable<Key> keys) { pressed = new HashSet<Key>(keys); }

        public bool IsPressed(Key key) { return pressed.Contains(key); }
    }

    public class Keyboard : IDisposable
    {
        private readonly HashSet<Key> held = new HashSet<Key>();
        private Control window;

        public Keyboard(DirectInput directInput) { }

        public void SetCooperativeLevel(IntPtr windowHandle, CooperativeLevel level)
        {
            window = Control.FromHandle(windowHandle);
            window.KeyDown += OnKeyDown;
            window.KeyUp += OnKeyUp;
        }

        public void Acquire() { }

        public void Unacquire() { held.Clear(); }

        public KeyboardState GetCurrentState() { return new KeyboardState(held); }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            Key key;
            if (Enum.TryParse(e.KeyCode.ToString(), out key)) held.Add(key);
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            Key key;
            if (Enum.TryParse(e.KeyCode.ToString(), out key)) held.Remove(key);
        }

        public void Dispose()
        {
            if (window == null) return;
            window.KeyDown -= OnKeyDown;
            window.KeyUp -= OnKeyUp;
            window = null;
        }
    }
}
