// Stand-in for SharpDX.Windows: a plain Windows Forms window and a loop that pumps its messages.
using System;
using System.Windows.Forms;

namespace SharpDX.Windows
{
    public class RenderForm : Form
    {
        public RenderForm(string text)
        {
            Text = text;
        }
    }

    public static class RenderLoop
    {
        /// <summary>Pumps the form's messages and calls the callback once a pass until the form is
        /// closed or disposed.</summary>
        public static void Run(Form form, Action renderCallback)
        {
            bool alive = true;
            form.FormClosed += (sender, e) => alive = false;
            while (true)
            {
                Application.DoEvents();
                if (!alive || form.IsDisposed) return;
                renderCallback();
            }
        }
    }
}
