/*
 * An alignment choice plus a rectangle's four edges with width, height and half width, all stored
 * as fields rather than computed.
 */
using SharpDX;

namespace LanlaVan
{
    public enum Alignment
    {
        None,
        LeftAlign,
        RightAlign,
        CenterAlign
    }

    public struct FontData
    {
        public float Left;
        public float Top;
        public float Right;
        public float Bottom;
        public float Width;
        public float Height;
        public float HalfWidth;
    }
}
