/*
 * Byte-exact structs laid out to match GPU constant buffers: a 64-byte block holding one 4x4 float
 * matrix, and a 16-byte block of four 4-byte values at fixed offsets.
 */
using SharpDX;

namespace LanlaVan
{
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size=64)]
    public struct VS_CONSTANT_BUFFER
    {
        [System.Runtime.InteropServices.FieldOffset(0)]
        public Matrix MatrixTransform;
    }

    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Explicit, Size = 16)]
    public struct CBUFFER_PS
    {
        [System.Runtime.InteropServices.FieldOffset(0)]
        public float timer;
        [System.Runtime.InteropServices.FieldOffset(4)]
        public float waterTop;
        [System.Runtime.InteropServices.FieldOffset(8)]
        public int justDistort;
        /// <summary>
        /// Fills bytes 12 to 15 so the struct reaches its declared 16-byte size, a multiple of 16.
        /// </summary>
        [System.Runtime.InteropServices.FieldOffset(12)]
        public float padding; // .. just for alignment
    }
}
