// Stand-in for SharpDX.D3DCompiler: no HLSL compiler runs here, and the stand-in shaders draw
// nothing, so the file read under a .cso name may hold HLSL source (as the project ships it).
using System;
using System.IO;

namespace SharpDX.D3DCompiler
{
    public class ShaderBytecode : IDisposable
    {
        /// <summary>Reads the named file; a missing file throws FileNotFoundException. The stand-in
        /// shaders use none of its bytes.</summary>
        public static ShaderBytecode FromFile(string fileName)
        {
            File.ReadAllBytes(fileName);
            return new ShaderBytecode();
        }

        public void Dispose() { }
    }

    /// <summary>Nothing reads the signature here: the stand-in InputLayout does not check it.</summary>
    public class ShaderSignature
    {
        public static ShaderSignature GetInputSignature(ShaderBytecode bytecode)
        {
            return new ShaderSignature();
        }
    }
}
