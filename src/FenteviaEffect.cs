/*
 * Wraps a precompiled pixel shader loaded from a file together with a dynamic constant buffer
 * sized to CBUFFER_PS. The constructor loads the bytecode and creates both GPU objects. Callers
 * then fill the public vars field and call UpdateVars, which copies it into the buffer and binds
 * that buffer to pixel shader slot 0 on the device's immediate context. Dispose, or the finalizer,
 * releases both objects.
 */
using System;
using System.Drawing.Imaging;

using System.IO;
using System.Runtime.InteropServices;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.D3DCompiler;

using Buffer = SharpDX.Direct3D11.Buffer;

namespace LanlaVan
{
    public class FenteviaEffect : IDisposable
    {
        Buffer constantBufferPS;
        Device dev;
        DeviceContext dvc;
        private bool disposed = false;
        public PixelShader PS;
        public CBUFFER_PS vars;

        public FenteviaEffect(Device device, string FileName)
        {
            //Verify file exists.
            if (!File.Exists(FileName))
            {
                OutputWindow.Report(this, "Compiled pixel shader file not found: {0} ", FileName);
                // Returning here leaves the device, context, shader and buffer null, so
                // UpdateVars's null check makes later calls do nothing.
                return;
            }

            dev = device;
            dvc = device.ImmediateContext;

            //load shader files
            using (ShaderBytecode psBuild = ShaderBytecode.FromFile(FileName))
                 PS = new PixelShader(dev, psBuild);

            if (PS == null)
            {
                OutputWindow.Report(this, "in FenteviaEffect - unable to create pixel shader");
                return;
            }

            //CONSTANT BUFFER - PASS DATA TO SHADER
            int size = Marshal.SizeOf(typeof(CBUFFER_PS));

            // Dynamic usage with CPU write access is what lets UpdateVars map this buffer with
            // WriteDiscard; Direct3D also requires the size to be a multiple of 16 bytes, so
            // CBUFFER_PS must marshal to such a size.
            BufferDescription description = new BufferDescription(   //create buffer description
                size,                                      //size
                ResourceUsage.Dynamic,                     //usage
                BindFlags.ConstantBuffer,                  //flags
                CpuAccessFlags.Write,                      //options
                ResourceOptionFlags.None,
                0);

            constantBufferPS = new Buffer(dev, description);   //create buffer from description 
        }

        //---------------------------------------------------------
        // Update shader variables
        //---------------------------------------------------------
        public void UpdateVars()
        {
            if ((constantBufferPS == null) || (PS == null)) return;
            DataStream stream;

            // WriteDiscard hands back fresh memory rather than the contents the GPU may still be
            // reading, so the whole struct is rewritten on every call.
            dvc.MapSubresource(constantBufferPS,
                          MapMode.WriteDiscard,
                          MapFlags.None,
                          out stream);

            stream.Write<CBUFFER_PS>(vars);

            dvc.UnmapSubresource(constantBufferPS, 0);  //commit to graphic card
            stream.Dispose();

            // Binding on every update puts this buffer back in slot 0 even if other code has bound
            // a different buffer there.
            dvc.PixelShader.SetConstantBuffer(0, constantBufferPS);
        }

        //---------------------------------------------------------
        // Release resources
        //---------------------------------------------------------
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // This guard makes a second Dispose call, or the finalizer after an explicit Dispose,
            // do nothing.
            if (disposed) return;

            if (disposing)
            {
            }

            // Free GPU resources
            if (constantBufferPS != null)
            {
                constantBufferPS.Dispose();
                constantBufferPS = null;
            }

            if (PS != null)
            {
                PS.Dispose();
                PS = null;
            }

            disposed = true;
        }

        /// <summary>
        /// This runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~FenteviaEffect()
        {
            Dispose(false);
        }
    }
}
