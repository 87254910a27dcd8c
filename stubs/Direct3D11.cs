// Stand-in for SharpDX.Direct3D11: there is no Direct3D 11 device here, so it is not rebuilt.
// Buffers own real memory and textures keep the pixels read from DDS files; whatever only draws
// or sets pipeline state does nothing, and no picture is produced.
using System;
using System.IO;
using System.Runtime.InteropServices;
using SharpDX.Direct3D;
using SharpDX.DXGI;

namespace SharpDX.Direct3D11
{
    public enum DeviceCreationFlags { None, Debug }
    public enum ResourceUsage { Default, Immutable, Dynamic }
    [Flags] public enum BindFlags { None = 0, VertexBuffer = 1, IndexBuffer = 2, ConstantBuffer = 4, ShaderResource = 8, RenderTarget = 16 }
    [Flags] public enum CpuAccessFlags { None = 0, Write = 1 }
    public enum ResourceOptionFlags { None }
    public enum MapMode { WriteDiscard }
    public enum MapFlags { None }
    public enum InputClassification { PerVertexData }
    public enum BlendOption { Zero, One, SourceAlpha, InverseSourceAlpha }
    public enum BlendOperation { Add }
    public enum ColorWriteMaskFlags { All }
    public enum DepthWriteMask { Zero, All }
    public enum Comparison { Never, LessEqual, Always }
    public enum StencilOperation { Keep }
    public enum CullMode { None, Front, Back }
    public enum FillMode { Wireframe, Solid }
    public enum Filter { MinMagMipPoint, MinMagMipLinear, Anisotropic }
    public enum TextureAddressMode { Wrap, Clamp }
    public enum DepthStencilClearFlags { Depth }

    /// <summary>Base of every device object; releasing one frees nothing unless it owns memory.</summary>
    public class DeviceChild : IDisposable
    {
        public virtual void Dispose() { }
    }

    public class Device : DeviceChild
    {
        private DeviceContext context;

        /// <summary>
        /// The driver type and flags are ignored and no device is made, so Debug turns on no debug
        /// layer; SharpDX creates a native device here and throws when it cannot.
        /// </summary>
        public Device(DriverType driverType, DeviceCreationFlags flags)
        {
            context = new DeviceContext();
        }

        public DeviceContext ImmediateContext { get { return context; } }

        /// <summary>
        /// Always 11_0 in this stub, whereas SharpDX reports the level the device was actually
        /// created with.
        /// </summary>
        public FeatureLevel FeatureLevel { get { return FeatureLevel.Level_11_0; } }

        public static void CreateWithSwapChain(DriverType driverType, DeviceCreationFlags flags, SwapChainDescription description, out Device device, out SwapChain swapChain)
        {
            device = new Device(driverType, flags);
            swapChain = new SwapChain(device, description);
        }
    }

    public class Resource : DeviceChild
    {
        /// <summary>Reads a DDS file into a texture that keeps its size and pixels.</summary>
        public static T FromFile<T>(Device device, string fileName) where T : Resource
        {
            return (T)(object)Texture2D.FromDds(fileName);
        }

        public T QueryInterface<T>() where T : Resource
        {
            // Only a cast here: no new interface reference is taken, and asking for a type the
            // object is not throws InvalidCastException, where SharpDX throws a SharpDXException
            // for an interface the object lacks.
            return (T)(object)this;
        }
    }

    public struct Texture2DDescription
    {
        public int Width;
        public int Height;
        public int MipLevels;
        public int ArraySize;
        public Format Format;
        public SampleDescription SampleDescription;
        public ResourceUsage Usage;
        public BindFlags BindFlags;
        public CpuAccessFlags CpuAccessFlags;
        public ResourceOptionFlags OptionFlags;
    }

    public class Texture2D : Resource
    {
        /// <summary>R, G, B, A bytes, row after row; null for a texture made from a description.</summary>
        internal byte[] Pixels;

        public Texture2D(Device device, Texture2DDescription description)
        {
            // The description is stored unchecked, while SharpDX refuses an invalid one, such as a
            // zero width, with an exception.
            Description = description;
        }

        public Texture2DDescription Description { get; private set; }

        internal static Texture2D FromDds(string fileName)
        {
            using (Pfim.IImage image = Pfim.Pfim.FromFile(fileName))
            {
                int size;
                if (image.Format == Pfim.ImageFormat.Rgba32) size = 4;
                else if (image.Format == Pfim.ImageFormat.Rgb24) size = 3;
                else throw new NotSupportedException("DDS pixel format " + image.Format + " in " + fileName);

                // Pfim gives B, G, R(, A) bytes; the texture keeps R, G, B, A.
                byte[] pixels = new byte[image.Width * image.Height * 4];
                for (int y = 0; y < image.Height; y++)
                    for (int x = 0; x < image.Width; x++)
                    {
                        int src = y * image.Stride + x * size;
                        int dst = (y * image.Width + x) * 4;
                        pixels[dst] = image.Data[src + 2];
                        pixels[dst + 1] = image.Data[src + 1];
                        pixels[dst + 2] = image.Data[src];
                        pixels[dst + 3] = size == 4 ? image.Data[src + 3] : (byte)255;
                    }

                Texture2DDescription description = new Texture2DDescription
                {
                    Width = image.Width,
                    Height = image.Height,
                    MipLevels = 1,
                    ArraySize = 1,
                    Format = Format.R8G8B8A8_UNorm,
                    SampleDescription = new SampleDescription(1, 0),
                    BindFlags = BindFlags.ShaderResource
                };
                return new Texture2D(null, description) { Pixels = pixels };
            }
        }
    }

    public struct BufferDescription
    {
        public int SizeInBytes;
        public ResourceUsage Usage;
        public BindFlags BindFlags;
        public CpuAccessFlags CpuAccessFlags;
        public ResourceOptionFlags OptionFlags;
        public int StructureByteStride;

        public BufferDescription(int sizeInBytes, ResourceUsage usage, BindFlags bindFlags, CpuAccessFlags cpuAccessFlags, ResourceOptionFlags optionFlags, int structureByteStride)
        {
            SizeInBytes = sizeInBytes;
            Usage = usage;
            BindFlags = bindFlags;
            CpuAccessFlags = cpuAccessFlags;
            OptionFlags = optionFlags;
            StructureByteStride = structureByteStride;
        }
    }

    /// <summary>Owns memory of its SizeInBytes, which mapping and updates write into.</summary>
    public class Buffer : Resource
    {
        internal IntPtr Memory;

        public Buffer(Device device, BufferDescription description)
        {
            Description = description;
            // Any size is allocated here, while Direct3D 11 refuses a buffer of zero bytes.
            Memory = Marshal.AllocHGlobal(description.SizeInBytes);
            Utilities.ClearMemory(Memory, 0, description.SizeInBytes);
        }

        public Buffer(Device device, DataStream data, BufferDescription description) : this(device, description)
        {
            Utilities.CopyMemory(Memory, data.DataPointer, (int)Math.Min(data.Length, description.SizeInBytes));
        }

        public BufferDescription Description { get; private set; }

        public override void Dispose()
        {
            if (Memory == IntPtr.Zero) return;
            Marshal.FreeHGlobal(Memory);
            Memory = IntPtr.Zero;
        }
    }

    public class ShaderResourceView : DeviceChild
    {
        public ShaderResourceView(Device device, Resource resource) { Resource = resource; }

        public Resource Resource { get; private set; }
    }

    public class RenderTargetView : DeviceChild
    {
        public RenderTargetView(Device device, Resource resource) { }
    }

    public class DepthStencilView : DeviceChild { }

    public class VertexShader : DeviceChild
    {
        public VertexShader(Device device, SharpDX.D3DCompiler.ShaderBytecode bytecode) { }
    }

    public class PixelShader : DeviceChild
    {
        public PixelShader(Device device, SharpDX.D3DCompiler.ShaderBytecode bytecode) { }
    }

    public struct InputElement
    {
        public const int AppendAligned = -1;

        public InputElement(string name, int index, Format format, int alignedByteOffset, int slot, InputClassification classification, int stepRate) { }
    }

    public class InputLayout : DeviceChild
    {
        public InputLayout(Device device, SharpDX.D3DCompiler.ShaderSignature signature, InputElement[] elements) { }
    }

    public struct VertexBufferBinding
    {
        public VertexBufferBinding(Buffer buffer, int stride, int offset) { }
    }

    public struct RenderTargetBlendDescription
    {
        public bool IsBlendEnabled;
        public BlendOption SourceBlend;
        public BlendOption DestinationBlend;
        public BlendOperation BlendOperation;
        public BlendOption SourceAlphaBlend;
        public BlendOption DestinationAlphaBlend;
        public BlendOperation AlphaBlendOperation;
        public ColorWriteMaskFlags RenderTargetWriteMask;
    }

    public class BlendStateDescription
    {
        public RenderTargetBlendDescription[] RenderTarget = new RenderTargetBlendDescription[8];
    }

    public struct DepthStencilOperationDescription
    {
        public StencilOperation FailOperation;
        public StencilOperation DepthFailOperation;
        public StencilOperation PassOperation;
        public Comparison Comparison;
    }

    public struct DepthStencilStateDescription
    {
        public bool IsDepthEnabled;
        public DepthWriteMask DepthWriteMask;
        public Comparison DepthComparison;
        public bool IsStencilEnabled;
        public byte StencilReadMask;
        public byte StencilWriteMask;
        public DepthStencilOperationDescription FrontFace;
        public DepthStencilOperationDescription BackFace;
    }

    public struct RasterizerStateDescription
    {
        public FillMode FillMode;
        public CullMode CullMode;
        public bool IsDepthClipEnabled;
        public bool IsMultisampleEnabled;
    }

    public struct SamplerStateDescription
    {
        public Filter Filter;
        public TextureAddressMode AddressU;
        public TextureAddressMode AddressV;
        public TextureAddressMode AddressW;
        public int MaximumAnisotropy;
        public Comparison ComparisonFunction;
        public float MaximumLod;
    }

    public class BlendState : DeviceChild
    {
        public BlendState(Device device, BlendStateDescription description) { }
    }

    public class DepthStencilState : DeviceChild
    {
        public DepthStencilState(Device device, DepthStencilStateDescription description) { }
    }

    public class RasterizerState : DeviceChild
    {
        public RasterizerState(Device device, RasterizerStateDescription description) { }
    }

    public class SamplerState : DeviceChild
    {
        public SamplerState(Device device, SamplerStateDescription description) { }
    }

    public class InputAssemblerStage
    {
        public PrimitiveTopology PrimitiveTopology { get; set; }
        public InputLayout InputLayout { get; set; }
        public void SetVertexBuffers(int slot, VertexBufferBinding binding) { }
        public void SetIndexBuffer(Buffer buffer, Format format, int offset) { }
    }

    public class ShaderStage
    {
        public void Set(DeviceChild shader) { }
        public void SetConstantBuffer(int slot, Buffer buffer) { }
        public void SetShaderResource(int slot, ShaderResourceView view) { }
        public void SetSampler(int slot, SamplerState sampler) { }
    }

    public class RasterizerStage
    {
        public RasterizerState State { get; set; }
        public void SetViewport(Viewport viewport) { }
    }

    public class OutputMergerStage
    {
        public void SetRenderTargets(RenderTargetView view) { }
        public void SetTargets(RenderTargetView view) { }
        public void SetBlendState(BlendState state, Color4? blendFactor, int sampleMask) { }
        public void SetDepthStencilState(DepthStencilState state, int reference) { }
    }

    public class DeviceContext : DeviceChild
    {
        public readonly InputAssemblerStage InputAssembler = new InputAssemblerStage();
        public readonly ShaderStage VertexShader = new ShaderStage();
        public readonly ShaderStage PixelShader = new ShaderStage();
        public readonly RasterizerStage Rasterizer = new RasterizerStage();
        public readonly OutputMergerStage OutputMerger = new OutputMergerStage();

        /// <summary>Hands back a stream over the buffer's own memory.</summary>
        public void MapSubresource(Buffer buffer, MapMode mode, MapFlags flags, out DataStream stream)
        {
            // With WriteDiscard this hands back the buffer's current memory, so earlier contents
            // stay readable, while Direct3D 11 gives the caller memory whose old contents are
            // undefined; Direct3D 11 also refuses to map a buffer that is not Dynamic with CPU
            // write access, which this stub never checks.
            stream = new DataStream(buffer.Memory, buffer.Description.SizeInBytes, true, true);
        }

        public void UnmapSubresource(Buffer buffer, int subresource) { }

        /// <summary>As on Direct3D 11, a Dynamic buffer takes no update: it is written by mapping.</summary>
        public void UpdateSubresource<T>(ref T data, Buffer buffer) where T : struct
        {
            if (buffer.Description.Usage == ResourceUsage.Dynamic) return;
            Marshal.StructureToPtr(data, buffer.Memory, false);
        }

        public void DrawIndexed(int indexCount, int startIndex, int baseVertex) { }

        public void ClearRenderTargetView(RenderTargetView view, Color color) { }

        public void ClearDepthStencilView(DepthStencilView view, DepthStencilClearFlags flags, float depth, byte stencil) { }
    }
}
