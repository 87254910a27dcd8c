/*
 * Vertex of position, four-component color and texture coordinate, 36 bytes in sequence.
 */
using SharpDX;

namespace LanlaVan
{
    public struct VertPosColTex
    {
        public Vector3 Position;
        public Vector4 Color;
        public Vector2 TextureCoordinate;
    }
}
