// Stand-in for SharpDX.DXGI: there is no DXGI swap chain here, so it is not rebuilt.
// Present shows nothing; with a sync interval it waits that many 60 Hz frames, which paces the loop.
using System;
using System.Threading;
using SharpDX.Direct3D11;

namespace SharpDX.DXGI
{
    public enum Format { R8G8B8A8_UNorm, R32G32B32_Float, R32G32B32A32_Float, R32G32_Float, R16_UInt }
    public enum SwapChainFlags { None }
    public enum SwapEffect { Discard }
    public enum Usage { RenderTargetOutput }
    public enum PresentFlags { None }

    public struct Rational
    {
        public Rational(int numerator, int denominator) { }
    }

    public struct SampleDescription
    {
        public SampleDescription(int count, int quality) { }
    }

    public struct ModeDescription
    {
        public int Width;
        public int Height;

        /// <summary>
        /// Only the width and height are kept; the refresh rate and format are dropped here, while
        /// SharpDX's struct stores them in its RefreshRate and Format fields.
        /// </summary>
        public ModeDescription(int width, int height, Rational refreshRate, Format format)
        {
            Width = width;
            Height = height;
        }
    }

    public struct SwapChainDescription
    {
        public int BufferCount;
        public SwapChainFlags Flags;
        public bool IsWindowed;
        public ModeDescription ModeDescription;
        public IntPtr OutputHandle;
        public SampleDescription SampleDescription;
        public SwapEffect SwapEffect;
        public Usage Usage;
    }

    public class SwapChain : IDisposable
    {
        private Texture2D backBuffer;

        public SwapChain(Device device, SwapChainDescription description)
        {
            backBuffer = new Texture2D(device, new Texture2DDescription
            {
                Width = description.ModeDescription.Width,
                Height = description.ModeDescription.Height,
                Format = Format.R8G8B8A8_UNorm,
                BindFlags = BindFlags.RenderTarget
            });
        }

        public T GetBackBuffer<T>(int index) where T : Resource
        {
            return (T)(object)backBuffer;
        }

        public void Present(int syncInterval, PresentFlags flags)
        {
            Thread.Sleep(syncInterval * 1000 / 60);
        }

        /// <summary>
        /// Nothing is released here, whereas SharpDX frees the native swap chain.
        /// </summary>
        public void Dispose() { }
    }
}
