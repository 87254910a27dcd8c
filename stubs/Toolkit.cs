// Stand-in for SharpDX.Toolkit.Graphics: textures are read from DDS files through Pfim and their
// pixels can be copied into an Image; the SpriteBatch only draws, so it does nothing.
using System;
using System.Runtime.InteropServices;
using SharpDX.Direct3D11;

namespace SharpDX.Toolkit.Graphics
{
    public enum TextureFlags { ShaderResource }
    public enum SpriteSortMode { Deferred }

    public class GraphicsDevice : IDisposable
    {
        public Device MainDevice { get; private set; }

        public static GraphicsDevice New(Device device)
        {
            return new GraphicsDevice { MainDevice = device };
        }

        public void Dispose() { }
    }

    public class SpriteBatch : IDisposable
    {
        public SpriteBatch(GraphicsDevice graphicsDevice, int batchCapacity) { }
        public void Begin(SpriteSortMode sortMode) { }
        public void Draw(ShaderResourceView texture, RectangleF destination, Color color) { }
        public void End() { }
        public void Dispose() { }
    }

    public struct TextureDescription
    {
        public int Width;
        public int Height;
    }

    public class Texture : IDisposable
    {
        private Device device;
        private Texture2D texture;

        public static Texture Load(GraphicsDevice graphicsDevice, string fileName, TextureFlags flags, ResourceUsage usage)
        {
            return new Texture { device = graphicsDevice.MainDevice, texture = Texture2D.FromDds(fileName) };
        }

        public TextureDescription Description
        {
            get { return new TextureDescription { Width = texture.Description.Width, Height = texture.Description.Height }; }
        }

        public Texture ToStaging()
        {
            // Shares this texture's pixels instead of making an empty staging texture as the
            // Toolkit does, so GetData can read them straight away.
            return new Texture { device = device, texture = texture };
        }

        /// <summary>Copies the staging texture's R, G, B, A pixels to the destination.</summary>
        public void GetData(Texture stagingTexture, DataPointer destination, int arraySlice, int mipSlice, bool doNotWaitForGpu)
        {
            byte[] pixels = stagingTexture.texture.Pixels;
            Marshal.Copy(pixels, 0, destination.Pointer, Math.Min(pixels.Length, destination.Size));
        }

        public static implicit operator ShaderResourceView(Texture texture)
        {
            return new ShaderResourceView(texture.device, texture.texture);
        }

        public void Dispose() { }
    }

    /// <summary>One 32-bit R, G, B, A image in memory of its own.</summary>
    public class Image : IDisposable
    {
        public IntPtr DataPointer { get; private set; }
        public int TotalSizeInBytes { get; private set; }
        public PixelBuffer[] PixelBuffer { get; private set; }

        public static Image New(TextureDescription description)
        {
            // Always 4 bytes a pixel and a single pixel buffer, since this description carries
            // only width and height; the Toolkit sizes an image by its format, mip levels and
            // array size.
            int rowPitch = description.Width * 4;
            Image image = new Image { TotalSizeInBytes = rowPitch * description.Height };
            image.DataPointer = Marshal.AllocHGlobal(image.TotalSizeInBytes);
            image.PixelBuffer = new[] { new PixelBuffer(image.DataPointer, rowPitch) };
            return image;
        }

        public void Dispose()
        {
            if (DataPointer == IntPtr.Zero) return;
            Marshal.FreeHGlobal(DataPointer);
            DataPointer = IntPtr.Zero;
        }
    }

    public class PixelBuffer
    {
        private IntPtr data;
        private int rowPitch;

        public PixelBuffer(IntPtr data, int rowPitch)
        {
            this.data = data;
            this.rowPitch = rowPitch;
        }

        public T GetPixel<T>(int x, int y) where T : struct
        {
            return Marshal.PtrToStructure<T>(data + y * rowPitch + x * Marshal.SizeOf<T>());
        }
    }
}
