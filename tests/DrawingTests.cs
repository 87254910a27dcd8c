/*
 * Checks how SpriteBatchDistort builds quad corners and texture coordinates, lays out and measures
 * text, uploads its shader matrix and flushes a full vertex buffer. It also checks how TextureM
 * loads a texture and how FenteviaEffect writes its constants. The tests read the batch's arrays,
 * counts and buffers by field name through Reflect. To see what a shader would receive, they map
 * the stub buffers, whose memory keeps the last data written. Every test gets a fresh batch, and
 * most open it with Begin on a sheet, because draws made before Begin are dropped.
 */
using System;
using System.Runtime.InteropServices;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using Xunit;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace LanlaVan.Tests
{
    public class DrawingTests
    {
        // FontTexture.dds: the space glyph is 13 wide, every glyph 28 high at rows 32 apart, and
        // the widths sum to 1058, so the average width is (1 + 1058) / 95.
        const float Average = 1059 / 95f;

        Device dev;
        SpriteBatchDistort batch;

        public DrawingTests()
        {
            batch = Reflect.NewBatch(out dev);
        }

        /// <summary>
        /// In the stub, mapping exposes the buffer's own memory, so the returned stream reads back
        /// the last upload rather than a discarded copy.
        /// </summary>
        static DataStream Map(Buffer buffer, DeviceContext dvc)
        {
            DataStream stream;
            dvc.MapSubresource(buffer, MapMode.WriteDiscard, MapFlags.None, out stream);
            return stream;
        }

        /// <summary>
        /// Compares one queued vertex's x and y to three decimal places. The array argument names
        /// the batch field read: vertices for sprites, texverts for text.
        /// </summary>
        void AssertCorner(int index, float x, float y, string array = "vertices")
        {
            Vector3 position = Reflect.Vertex(batch, index, array);
            Assert.Equal(x, position.X, 3);
            Assert.Equal(y, position.Y, 3);
        }

        [Fact]
        public void QuadCornersFollowScaleOffsetsAndRotation()
        {
            batch.Begin(Reflect.Sheet(dev), null);
            // Scale 2 x 3 grows the 40 x 20 source and the corner offsets with it.
            batch.Draw(new Rectangle(0, 0, 40, 20), new Vector2(100, 50), Vector2.Zero, new Vector2(2, 3), 0, 1, 2, 0, 0, -1, 1, 0, 0, Color.White, Color.White, Color.White, Color.White);
            // Without the offsets, the 80 x 60 quad has corners (100,50), (180,50), (180,110) and
            // (100,110). The pairs (1,2) and (-1,1) times the scale add (2,6) to the first corner
            // and (-2,3) to the third; the other pairs are zero.
            AssertCorner(0, 102, 56);
            AssertCorner(1, 180, 50);
            AssertCorner(2, 178, 113);
            AssertCorner(3, 100, 110);

            // A quarter turn about pos plus the scaled origin, (110, 110).
            batch.Draw(new Rectangle(0, 0, 10, 10), new Vector2(100, 100), new Vector2(5, 5), new Vector2(2, 2), (float)Math.PI / 2, Color.White);
            // Before turning, the 20 x 20 quad runs from (100,100) to (120,120) with its top-left
            // at pos. A quarter turn about (110,110) sends an offset (x, y) to (-y, x), so
            // (100,100), at (-10,-10), lands on (120,100).
            AssertCorner(4, 120, 100);
            AssertCorner(5, 120, 120);
            AssertCorner(6, 100, 120);
            AssertCorner(7, 100, 100);
        }

        [Fact]
        public void FlipHorizontallySwapsTheTextureColumns()
        {
            batch.Begin(Reflect.Sheet(dev), null);
            batch.Draw(new Rectangle(32, 0, 32, 32), Vector2.Zero, Vector2.Zero, Vector2.One, 0, Color.White, SpriteBatchDistort.FlipEffect.FlipHorizontally);
            batch.DrawTransformedVertices(new Rectangle(32, 0, 32, 32), Vector2.Zero, Vector2.Zero, Vector2.UnitX, Vector2.One, Vector2.UnitY, Color.White, SpriteBatchDistort.FlipEffect.FlipHorizontally);

            VertPosColTex[] quads = Reflect.Get<VertPosColTex[]>(batch, "vertices");
            foreach (int first in new[] { 0, 4 })
            {
                // Here the sheet is 128 pixels square, so columns 32 to 64 span u 0.25 to 0.5.
                // Flipped, the first corner takes the right edge 0.5 and the third takes the left
                // edge 0.25, while v still runs from 0 to 0.25. The plain draw and the transformed
                // draw must both do this.
                Assert.Equal(new Vector2(0.5f, 0), quads[first].TextureCoordinate);
                Assert.Equal(new Vector2(0.25f, 0.25f), quads[first + 2].TextureCoordinate);
            }
        }

        [Fact]
        public void DrawLineWithAnEmptyRectangleIsAsLongAndThickAsAsked()
        {
            batch.Begin(Reflect.Sheet(dev), null);
            batch.DrawLine(Rectangle.Empty, Vector2.Zero, new Vector2(30, 40), Color.White);

            // Length 50 along (0.6, 0.8), thickness 2 across it.
            Vector3 start = Reflect.Vertex(batch, 0);
            // Corner 1 lies along the line from corner 0, and corner 3 lies across it, at the full
            // thickness.
            Assert.Equal(50, (Reflect.Vertex(batch, 1) - start).Length(), 3);
            Assert.Equal(2, (Reflect.Vertex(batch, 3) - start).Length(), 3);
        }

        [Fact]
        public void WorldAndCameraChangesReachTheShaderAndTextKeepsItsSnapshot()
        {
            Buffer constants = Reflect.Get<Buffer>(batch, "constantBufferVS");
            // Maps the vertex constant buffer and applies its first matrix to a point, as the
            // shader would. TransformCoordinate divides by w, and each call sees the batch's most
            // recent upload.
            Func<Vector3, Vector3> shaderSees = point =>
            {
                using (DataStream stream = Map(constants, dev.ImmediateContext))
                    return Vector3.TransformCoordinate(point, stream.Read<Matrix>());
            };
            // Read before any draw, this is the baseline that the later checks compare against.
            Vector3 pixel100 = shaderSees(new Vector3(100, 0, 0));

            batch.Begin(Reflect.Sheet(dev), null);
            batch.SetWorld(Matrix.Translation(100, 0, 0));
            batch.Draw(new Rectangle(0, 0, 10, 10), Vector2.Zero, Vector2.Zero, Vector2.One, 0, Color.White);
            batch.EndVerts();
            // Once EndVerts has run, the origin lands where x 100 used to, so the translated world
            // has been combined into the uploaded matrix.
            Assert.Equal(pixel100, shaderSees(Vector3.Zero));

            // Text is drawn last, with the matrices taken when the batch was made.
            batch.Begin(Reflect.Sheet(dev), null);
            batch.Draw(new Rectangle(0, 0, 10, 10), Vector2.Zero, Vector2.Zero, Vector2.One, 0, Color.White);
            batch.DrawStringFast("A", Vector2.Zero, Color.White);
            // End draws the text after the sprites, so the last upload is the text's matrix, which
            // leaves out the 100-pixel world still set.
            batch.End();
            Assert.Equal(pixel100, shaderSees(new Vector3(100, 0, 0)));

            // The perspective camera keeps right on the right, as a batch made for 3D does.
            batch.SetWorld(Matrix.Identity);
            batch.Use3DCamera();
            batch.Begin(Reflect.Sheet(dev), null);
            batch.Draw(new Rectangle(0, 0, 10, 10), Vector2.Zero, Vector2.Zero, Vector2.One, 0, Color.White);
            batch.End();
            // A positive x after the divide by w puts the point right of the view's centre.
            Assert.True(shaderSees(new Vector3(1024, 384, 0)).X > 0);
        }

        [Fact]
        public void DrawsBeforeBeginAreDropped()
        {
            batch.Draw(new Rectangle(0, 0, 10, 10), Vector2.Zero, Vector2.Zero, Vector2.One, 0, Color.White);
            batch.DrawTransformedVertices(new Rectangle(0, 0, 10, 10), Vector2.Zero, Vector2.Zero, Vector2.UnitX, Vector2.One, Vector2.UnitY, Color.White);
            batch.DrawStringFast("text", Vector2.Zero, Color.White);

            // Text goes to texverts and is counted by texvert_count, apart from sprite vertices,
            // so both counts show that nothing was queued.
            Assert.Equal(0, Reflect.Get<int>(batch, "vertex_count"));
            Assert.Equal(0, Reflect.Get<int>(batch, "texvert_count"));
        }

        [Fact]
        public void AFullBufferOf8192VerticesIsDrawnAndTheBatchGoesOn()
        {
            batch.Begin(Reflect.Sheet(dev), null);
            // Quads 0 to 2047 fill all 8192 vertices, so queueing quad 2048 first sends the full
            // buffer and then starts again with its own 4 vertices.
            for (int i = 0; i <= 2048; i++)
                batch.Draw(new Rectangle(0, 0, 1, 1), new Vector2(i, 0), Vector2.Zero, Vector2.One, 0, Color.White);

            Assert.Equal(4, Reflect.Get<int>(batch, "vertex_count"));
            AssertCorner(0, 2048, 0);
            using (DataStream uploaded = Map(Reflect.Get<Buffer>(batch, "vertexBuffer"), dev.ImmediateContext))
            {
                // Vertex 8191 is the fourth corner of quad 2047, its bottom-left at (2047, 1); the
                // z of 1 is what the batch writes for it.
                uploaded.Position = 8191 * Marshal.SizeOf(typeof(VertPosColTex));
                Assert.Equal(new Vector3(2047, 1, 1), uploaded.Read<VertPosColTex>().Position);
            }
        }

        [Fact]
        public void DrawStringFastPlacesTheSheetsGlyphsAndBreaksLines()
        {
            batch.Begin(Reflect.Sheet(dev), null);
            batch.DrawStringFast("A B\nC", new Vector2(10, 20), Color.White);

            // 'A' is 9 wide at x 2 to 11, y 66 to 94 of the 256 x 256 sheet; its quad is centred
            // half an average width right of pos.
            float a = 10 + Average / 2;
            AssertCorner(0, a - 4.5f, 20, "texverts");
            AssertCorner(2, a + 4.5f, 48, "texverts");
            VertPosColTex[] text = Reflect.Get<VertPosColTex[]>(batch, "texverts");
            Assert.Equal(new Vector2(2, 66) / 256, text[0].TextureCoordinate);
            Assert.Equal(new Vector2(11, 94) / 256, text[2].TextureCoordinate);
            // The space adds no quad but one advance: 'B' (11 wide) is two advances on.
            float advance = (Average + 13 * 0.5f) * 0.5f;
            // The advance is (11.147 + 6.5) × 0.5, about 8.82. B's centre is then about 15.57 +
            // 17.65 = 33.22, and its left edge about 27.72.
            AssertCorner(4, a + 2 * advance - 5.5f, 20, "texverts");
            // The line break returns to pos.X, one line (26) down; 'C' is 13 wide.
            AssertCorner(8, 10 - 6.5f, 46, "texverts");
            AssertCorner(10, 10 + 6.5f, 74, "texverts");
            // Three quads of four vertices, for A, B and C; the space and the line break add none.
            Assert.Equal(12, Reflect.Get<int>(batch, "texvert_count"));
        }

        [Fact]
        public void MeasureStringFastAddsAverageWidthsAndSpaceQuarters()
        {
            Vector2 size = batch.MeasureStringFast("ABCDEFGHIJ");

            // Worked through, 55.74 + 32.5 + 6.5 is about 94.74. The height is the 28-pixel glyph
            // height, not the 26-pixel line step.
            Assert.Equal(10 * Average * 0.5f + 10 * 13 * 0.25f + 13 * 0.5f, size.X, 3);
            Assert.Equal(28, size.Y);
        }

        [Fact]
        public void LoadTextureReadsTheShippedDdsAndKeepsTheSizeOnAMissingFile()
        {
            TextureM texture = new TextureM();
            texture.LoadTexture(dev, "FontTexture.dds");
            Assert.Equal(256, texture.width);
            Assert.Equal(256, texture.height);
            Assert.NotNull(texture.ResourceView);

            // Reusing the same TextureM shows that a missing file throws nothing: the view and
            // texels are cleared, and the width from the earlier load stays.
            texture.LoadTexture(dev, "missing.dds");
            Assert.Null(texture.ResourceView);
            Assert.Null(texture.texels);
            Assert.Equal(256, texture.width);
        }

        [Fact]
        public void EffectWritesItsVarsAndAMissingShaderLeavesItInert()
        {
            FenteviaEffect water = new FenteviaEffect(dev, "underwaterPS.cso");
            water.vars.timer = 1.5f;
            water.vars.justDistort = 1;
            water.UpdateVars();
            using (DataStream constants = Map(Reflect.Get<Buffer>(water, "constantBufferPS"), dev.ImmediateContext))
                Assert.Equal(water.vars, constants.Read<CBUFFER_PS>());

            FenteviaEffect missing = new FenteviaEffect(dev, "missing.cso");
            Assert.Null(missing.PS);
            // No assertion follows, so this passes as long as UpdateVars does not throw when no
            // shader was loaded.
            missing.UpdateVars();
        }
    }
}
