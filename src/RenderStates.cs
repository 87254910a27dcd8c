/*
 * Builds and owns one shared set of Direct3D 11 pipeline state objects on the device passed to the
 * constructor: four blend, three depth-stencil, four rasterizer and six sampler states. Init must
 * run after construction, because every public state field stays null until then. Each field is
 * filled by one of the four Create helpers, which fill a description struct and pass it to the
 * device-bound state constructor. Dispose, or the finalizer, releases every state that was created
 * and nulls its field, and any later call does nothing.
 */
using System;
using SharpDX.Direct3D11;

namespace LanlaVan
{
    public class RenderStates : IDisposable
    {
        /// <summary>
        /// Device that every state is created on; it is set by the constructor and read by each
        /// Create helper, so it must be valid before Init runs.
        /// </summary>
        public Device dev;

        /// <summary>
        /// Set once Dispose(bool) has run, so a second Dispose or the finalizer does not release
        /// anything twice.
        /// </summary>
        bool disposed = false;

        public BlendState opaque = null;
        public BlendState alphaBlend = null;
        public BlendState additive = null;
        public BlendState nonPremultiplied = null;

        public DepthStencilState depthNone = null;
        public DepthStencilState depthDefault = null;
        public DepthStencilState depthRead = null;

        public RasterizerState cullNone = null;
        public RasterizerState cullClockwise = null;
        public RasterizerState cullCounterClockwise = null;
        public RasterizerState wireframe = null;

        public SamplerState pointWrap = null;
        public SamplerState pointClamp = null;
        public SamplerState linearWrap = null;
        public SamplerState linearClamp = null;
        public SamplerState anisotropicWrap = null;
        public SamplerState anisotropicClamp = null;

        public RenderStates(Device device) { dev = device; }

        /// <summary>
        /// Initialize the internal object
        /// </summary>
        public void Init()
        {
            // Opaque uses One/Zero, which CreateBlendState treats as blending off, so the source
            // color simply replaces the target.
            opaque = CreateBlendState(SharpDX.Direct3D11.BlendOption.One, SharpDX.Direct3D11.BlendOption.Zero);

            // Premultiplied alpha: result = src + dst*(1-srcAlpha); a source color of 0.5 with
            // alpha 0.5 over a target of 1.0 gives 0.5 + 1.0*0.5 = 1.0.
            alphaBlend = CreateBlendState(SharpDX.Direct3D11.BlendOption.One, SharpDX.Direct3D11.BlendOption.InverseSourceAlpha);

            // Additive scales the source by its alpha and adds it to the unchanged target, so it
            // can only brighten what is already there.
            additive = CreateBlendState(SharpDX.Direct3D11.BlendOption.SourceAlpha, SharpDX.Direct3D11.BlendOption.One);

            // Straight-alpha blending for colors that are not premultiplied: src*srcAlpha +
            // dst*(1-srcAlpha).
            nonPremultiplied = CreateBlendState(SharpDX.Direct3D11.BlendOption.SourceAlpha, SharpDX.Direct3D11.BlendOption.InverseSourceAlpha);


            // depthNone skips the depth test, depthDefault tests and writes, and depthRead tests
            // against the stored depth without changing it.
            depthNone = CreateDepthStencilState(false, false);
            depthDefault = CreateDepthStencilState(true, true);
            depthRead = CreateDepthStencilState(true, false);

            cullNone = CreateRasterizerState(CullMode.None, FillMode.Solid);
            // Rasterizer descriptions leave IsFrontCounterClockwise false, so clockwise triangles
            // are front-facing; culling Front drops clockwise triangles and culling Back drops
            // counter-clockwise ones.
            cullClockwise = CreateRasterizerState(CullMode.Front, FillMode.Solid);
            cullCounterClockwise = CreateRasterizerState(CullMode.Back, FillMode.Solid);
            wireframe = CreateRasterizerState(CullMode.Back, FillMode.Wireframe);

            // Wrap repeats the texture outside 0..1 and Clamp repeats the edge texel; each filter
            // applies to minification, magnification and mip selection alike.
            pointWrap = CreateSamplerState(Filter.MinMagMipPoint, TextureAddressMode.Wrap);
            pointClamp = CreateSamplerState(Filter.MinMagMipPoint, TextureAddressMode.Clamp);
            linearWrap = CreateSamplerState(Filter.MinMagMipLinear, TextureAddressMode.Wrap);
            linearClamp = CreateSamplerState(Filter.MinMagMipLinear, TextureAddressMode.Clamp);
            anisotropicWrap = CreateSamplerState(Filter.Anisotropic, TextureAddressMode.Wrap);
            anisotropicClamp = CreateSamplerState(Filter.Anisotropic, TextureAddressMode.Clamp);
        }

        public BlendState CreateBlendState(BlendOption srcBlend, BlendOption destBlend)
        {
            BlendStateDescription blendDesc = new BlendStateDescription();
            // Blending is switched off only for the One/Zero pair, which would reproduce the
            // source anyway; any other pair turns it on.
            blendDesc.RenderTarget[0].IsBlendEnabled = (srcBlend != BlendOption.One || destBlend != BlendOption.Zero);
            // Color and alpha share the same factors and the Add operation, so alpha is blended
            // exactly like color.
            blendDesc.RenderTarget[0].SourceBlend =
            blendDesc.RenderTarget[0].SourceAlphaBlend = srcBlend;
            blendDesc.RenderTarget[0].DestinationBlend =
            blendDesc.RenderTarget[0].DestinationAlphaBlend = destBlend;
            blendDesc.RenderTarget[0].BlendOperation =
            blendDesc.RenderTarget[0].AlphaBlendOperation = SharpDX.Direct3D11.BlendOperation.Add;
            blendDesc.RenderTarget[0].RenderTargetWriteMask = ColorWriteMaskFlags.All;

            return new BlendState(dev, blendDesc);
        }

        public DepthStencilState CreateDepthStencilState(bool enable, bool writeEnable)
        {
            DepthStencilStateDescription depthStencilDesc = new DepthStencilStateDescription();

            depthStencilDesc.IsDepthEnabled = enable;
            depthStencilDesc.DepthWriteMask = writeEnable ? SharpDX.Direct3D11.DepthWriteMask.All : SharpDX.Direct3D11.DepthWriteMask.Zero;
            // LessEqual lets a fragment pass at the same depth as the stored value, so a surface
            // drawn again at equal depth is not rejected.
            depthStencilDesc.DepthComparison = Comparison.LessEqual;

            // Stencil is off; the full masks and Keep operations on both faces only give neutral
            // values in case it is switched on.
            depthStencilDesc.IsStencilEnabled = false;
            depthStencilDesc.StencilReadMask = 0xFF;
            depthStencilDesc.StencilWriteMask = 0xFF;
            depthStencilDesc.FrontFace.Comparison = Comparison.Always;
            depthStencilDesc.FrontFace.PassOperation = StencilOperation.Keep;
            depthStencilDesc.FrontFace.FailOperation = StencilOperation.Keep;
            depthStencilDesc.FrontFace.DepthFailOperation = StencilOperation.Keep;
            depthStencilDesc.BackFace = depthStencilDesc.FrontFace;

            return new DepthStencilState(dev, depthStencilDesc);
        }

        public RasterizerState CreateRasterizerState(CullMode cullMode, FillMode fillMode)
        {
            RasterizerStateDescription rasterizerDesc = new RasterizerStateDescription();

            rasterizerDesc.CullMode = cullMode;
            rasterizerDesc.FillMode = fillMode;
            // Fields not set here keep their zero struct defaults, so there is no depth bias and
            // no scissor test.
            rasterizerDesc.IsDepthClipEnabled = true;
            rasterizerDesc.IsMultisampleEnabled = true;

            return new RasterizerState(dev, rasterizerDesc);
        }

        public SamplerState CreateSamplerState(Filter filter, TextureAddressMode addressMode)
        {
            SamplerStateDescription samplerDesc = new SamplerStateDescription();

            samplerDesc.Filter = filter;
            samplerDesc.AddressU = addressMode;
            samplerDesc.AddressV = addressMode;
            samplerDesc.AddressW = addressMode;

            // Feature level 9_1 gets anisotropy 2 and every higher level gets 16; the value only
            // matters for the two Anisotropic samplers.
            samplerDesc.MaximumAnisotropy = (dev.FeatureLevel > SharpDX.Direct3D.FeatureLevel.Level_9_1) ? 16 : 2;
            // No upper LOD limit, so every mip level of a texture can be sampled.
            samplerDesc.MaximumLod = float.MaxValue;
            // The comparison function is only used by comparison filters, and none of the samplers
            // created here use one.
            samplerDesc.ComparisonFunction = Comparison.Never;

            return new SamplerState(dev, samplerDesc);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Finalizer path: the state objects are still released, because Dispose(bool) frees them
        /// whatever the flag says.
        /// </summary>
        ~RenderStates()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                }

                // Dispose unmanaged fields
                if (opaque != null) { opaque.Dispose(); opaque = null; }
                if (alphaBlend != null) { alphaBlend.Dispose(); alphaBlend = null; }
                if (additive != null) { additive.Dispose(); additive = null; }
                if (nonPremultiplied != null) { nonPremultiplied.Dispose(); nonPremultiplied = null; }
                if (depthNone != null) { depthNone.Dispose(); depthNone = null; }
                if (depthDefault != null) { depthDefault.Dispose(); depthDefault = null; }
                if (depthRead != null) { depthRead.Dispose(); depthRead = null; }
                if (cullNone != null) { cullNone.Dispose(); cullNone = null; }
                if (cullClockwise != null) { cullClockwise.Dispose(); cullClockwise = null; }
                if (cullCounterClockwise != null) { cullCounterClockwise.Dispose(); cullCounterClockwise = null; }
                if (wireframe != null) { wireframe.Dispose(); wireframe = null; }
                if (pointWrap != null) { pointWrap.Dispose(); pointWrap = null; }
                if (pointClamp != null) { pointClamp.Dispose(); pointClamp = null; }
                if (linearWrap != null) { linearWrap.Dispose(); linearWrap = null; }
                if (linearClamp != null) { linearClamp.Dispose(); linearClamp = null; }
                if (anisotropicWrap != null) { anisotropicWrap.Dispose(); anisotropicWrap = null; }
                if (anisotropicClamp != null) { anisotropicClamp.Dispose(); anisotropicClamp = null; }

                // Marking disposed at the end makes any repeated call skip the whole block.
                this.disposed = true;
            }
        }
    }
}
