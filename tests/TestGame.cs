using System;
using System.Reflection;
using System.Windows.Forms;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Toolkit.Graphics;
using Xunit;

// One window and one keyboard focus: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanlaVan.Tests
{
    /// <summary>
    /// Game1 driven frame by frame through its own loop callback; keys come through the window's
    /// key events. The content is read from the test's output folder, the working directory.
    /// </summary>
    class TestGame : Game1, IDisposable
    {
        public TestGame()
        {
            Init();
            Load();
        }

        public Form Form { get { return Reflect.Get<Form>(this, "renderForm"); } }
        public FenteviaPlayer Player { get { return Reflect.Get<FenteviaPlayer[]>(this, "characters")[0]; } }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                loopCallback();
        }

        public void Key(Keys key, bool down)
        {
            string handler = down ? "OnKeyDown" : "OnKeyUp";
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { new KeyEventArgs(key) });
        }

        /// <summary>
        /// Holds the key for that many frames. Update reads the state that the frame before took,
        /// so a key acts from the frame after it goes down to the frame after it comes up.
        /// </summary>
        public void Hold(Keys key, int frames)
        {
            Key(key, true);
            Frames(frames);
            Key(key, false);
            Frames(2);
        }

        public int Playing { get { return Reflect.Get<int>(Player, "current"); } }

        public void Dispose()
        {
            Form.Dispose();
        }
    }

    static class Reflect
    {
        public static T Get<T>(object target, string field)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo info = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (info != null)
                    return (T)info.GetValue(target);
            }
            throw new MissingFieldException(field);
        }

        /// <summary>A sprite batch made as Game1.Init makes it.</summary>
        public static SpriteBatchDistort NewBatch(out Device dev)
        {
            dev = new Device(DriverType.Hardware, DeviceCreationFlags.None);
            RenderStates states = new RenderStates(dev);
            states.Init();
            SpriteBatchDistort batch = new SpriteBatchDistort(GraphicsDevice.New(dev), new Viewport(0, 0, 1024, 768), states, true, "FontTexture.dds", -720.0f);
            batch.Default_Font_Size = 1.0f;
            return batch;
        }

        /// <summary>The shipped 128 x 128 sprite sheet, to begin a batch with.</summary>
        public static TextureM Sheet(Device dev)
        {
            TextureM sheet = new TextureM();
            sheet.LoadTexture(dev, "FenteviaBreath1.dds");
            return sheet;
        }

        public static Vector3 Vertex(SpriteBatchDistort batch, int index, string array = "vertices")
        {
            return Get<VertPosColTex[]>(batch, array)[index].Position;
        }
    }
}
