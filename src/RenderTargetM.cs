/*
 * Wraps an off-screen color render target: one RGBA8 texture, a render-target view for drawing
 * into it, and a shader-resource view stored on the TextureM for sampling it afterwards. After
 * construction, SetTarget binds it for drawing and Clear resets it, while the caller supplies any
 * depth buffer. Dispose or the finalizer releases the TextureM and the view once.
 */
using System;
using SharpDX;
using SharpDX.DXGI;

using SharpDX.Direct3D11;

namespace LanlaVan
{
    class RenderTargetM : IDisposable
    {
        public RenderTargetView RenderTargetView;
        public TextureM Texture;

        bool disposed = false;

        public RenderTargetM(SharpDX.Direct3D11.Device dev, int wide, int high)
        {
            // create the color texture
            if (Texture == null) Texture = new TextureM();
            Texture.width = wide;
            Texture.height = high;
            // One mip level and a single sample with no multisampling; both the RenderTarget and
            // ShaderResource bind flags are needed so the same texture can be drawn into and then
            // read by shaders.
            Texture.texels = new Texture2D(dev, new Texture2DDescription
            {
                ArraySize = 1,
                BindFlags = BindFlags.ShaderResource | BindFlags.RenderTarget,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = SharpDX.DXGI.Format.R8G8B8A8_UNorm,
                Width = Texture.width,
                Height = Texture.height,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Default
            });

            RenderTargetView = new RenderTargetView(dev, Texture.texels);
            Texture.ResourceView = new ShaderResourceView(dev, Texture.texels);
        }

        public void SetTarget(DeviceContext dvc)
        {
            // Binds only the color view, with no depth-stencil view, and sizes the viewport to the
            // whole texture, so a 512x256 target maps clip space onto all 512x256 pixels.
            dvc.OutputMerger.SetTargets(RenderTargetView);
            dvc.Rasterizer.SetViewport(new Viewport(0, 0, Texture.width, Texture.height));
        }

        public void Clear(DeviceContext dvc, DepthStencilView depthStencilView, Color color)
        {
            dvc.ClearRenderTargetView(RenderTargetView, color);
            // Depth is cleared to 1.0, the far plane, so the first fragment passes a LessEqual
            // test; the stencil value 0 is ignored because only the Depth flag is given.
            if (depthStencilView != null)
                dvc.ClearDepthStencilView(depthStencilView, DepthStencilClearFlags.Depth, 1f, 0);
        }

        private ShaderResourceView GetShaderResourceView()
        {
            return Texture.ResourceView;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~RenderTargetM()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Guarded by the disposed flag, so repeated Dispose calls or the finalizer release
            // nothing twice.
            if (!this.disposed)
            {
                if (disposing)
                {
                }

                // Dispose unmanaged fields
                if (Texture != null) { Texture.Dispose(); Texture = null; }
                if (RenderTargetView != null) { RenderTargetView.Dispose(); RenderTargetView = null; }

                this.disposed = true;
            }
        }
    }
}
