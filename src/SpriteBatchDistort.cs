using System;
using System.Linq;

using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Toolkit.Graphics;
using SharpDX.Direct3D;

namespace LanlaVan
{
    /// <summary>
    /// Batches textured quads into one shared dynamic vertex buffer and draws them with a fixed
    /// index pattern. Draw calls are only accepted between Begin and End. Sprite vertices and text
    /// vertices are kept apart and drawn at End, sprites first.
    /// </summary>
    public class SpriteBatchDistort : IDisposable
    {
        public enum FlipEffect
        {
            FlipHorizontally = 1,
            FlipVertically = 2,
            None = 0
        }

        #region variables
        /// <summary>
        /// Corners of the quad being built, in order top-left, top-right, bottom-right, bottom-left
        /// (with y growing downward). This matches the index pattern of triangles (0,1,2) and
        /// (2,3,0).
        /// </summary>
        private float x1, y1, x2, y2, x3, y3, x4, y4;
        private float z;

        private float u1,v1,u2,v2;
        
       
        // batch draw buffers
        private VertPosColTex[] vertices;
        /// <summary>
        /// Text quads have their own CPU array but are uploaded into the same GPU vertex buffer as
        /// sprites, so the two are never on the GPU at the same time.
        /// </summary>
        private VertPosColTex[] texverts;
        private short[] indices;

        InputLayout vertLayout;
        SharpDX.Direct3D11.VertexShader VS;
        SharpDX.Direct3D11.PixelShader PS;

        private SharpDX.Direct3D11.Buffer vertexBuffer;
        private SharpDX.Direct3D11.Buffer indexBuffer;
        private SharpDX.Direct3D11.PixelShader customPS;
        private bool disposed = false;
        private bool beginCalled = false;

        /// <summary>
        /// Always a multiple of 4, since every draw call adds one whole quad.
        /// </summary>
        int vertex_count = 0;
        int texvert_count;
        int vertexStride;
        int vertexOffset;

        // constant buffer
        SharpDX.Direct3D11.Buffer constantBufferVS;
        Matrix wrld;
        Matrix view;
        Matrix proj;
        Matrix WorldViewProj;
        Matrix ViewProj;

        public VS_CONSTANT_BUFFER vs_vars;

        // default camera
        /// hold the default camera position for use in 2D games
       public  Vector3 default_cam = new Vector3(400, 300, -720);
        // hold the default orogin for textures
       public Vector2 origin_default = new Vector2(0.5f, 0.5f);
        // use as the value for the z-depth if none is assigned
       public float default_depth = 1.0f;

        // DX
        SharpDX.Direct3D11.Device dev;
        DeviceContext dvc;
        GraphicsDevice gfx;
        RenderStates states;
        private Viewport viewport;

        #region font
        float default_font_size = 0.5f;
        FontData[] fd;
        float font_depth;
        Matrix txwrld;
        Matrix txview;
        Matrix txproj;
        public float text_h_space;
        public float text_v_space;
        #endregion
        #endregion
        /// <summary>
        /// Constructor for an optimised SpirteBatch
        /// </summary>
        /// <param name="graphics">GraphicsDevice</param>
        /// <param name="_viewport">Viewport</param>
        /// <param name="_states">RenderState</param>
        /// <param name="FontFile">
        /// Font file to load
        /// Optional: Default value "FontTexture.dds"
        /// </param>
        /// <param name="camera_depth">
        /// Distance the 3d camera is from the centre of the Y axis
        /// DEFAULT: -720
        /// This needs to be a negative value
        /// </param>
        public SpriteBatchDistort(GraphicsDevice graphics, Viewport _viewport, RenderStates _states, bool cameraFor2D,
                                string FontFile = "FontTexture.dds", float camera_depth = -720) 
        {
            this.gfx = graphics;
            
            dev = (SharpDX.Direct3D11.Device)gfx.MainDevice;
            dvc = dev.ImmediateContext;

            this.states = _states;

            viewport = _viewport;

            // Centres the camera on the viewport, e.g. 800x600 gives (400, 300, camera_depth).
            // With a negative depth it looks toward +z at the z = 0 plane.
            default_cam = new Vector3(viewport.Width / 2f, viewport.Height / 2f, camera_depth);

            // load main shader 
            dvc.InputAssembler.PrimitiveTopology = PrimitiveTopology.TriangleList;
            ShaderSignature inputSignature;
            // The compiled shaders are read by relative file name, so they must sit in the working
            // directory at run time.
            using (var vsByteCode = ShaderBytecode.FromFile("SpriteVS.cso"))
            {
                inputSignature = ShaderSignature.GetInputSignature(vsByteCode);
                VS = new SharpDX.Direct3D11.VertexShader(dev, vsByteCode);
            }
            
            using (var psByteCode = ShaderBytecode.FromFile("SpritePS.cso"))
            {
                PS = new SharpDX.Direct3D11.PixelShader(dev, psByteCode);
            }
            
            // Must match the field order of VertPosColTex: float3 position, float4 color, float2
            // texcoord. AppendAligned packs them back to back, giving offsets 0, 12 and 28.
            InputElement[] inputElements = new InputElement[] 
        {
            new InputElement( "SV_Position", 0, Format.R32G32B32_Float, InputElement.AppendAligned, 0, InputClassification.PerVertexData, 0),
            new InputElement("COLOR", 0, Format.R32G32B32A32_Float, InputElement.AppendAligned, 0, InputClassification.PerVertexData, 0),
            new InputElement("TEXCOORD", 0, Format.R32G32_Float, InputElement.AppendAligned, 0, InputClassification.PerVertexData, 0),
        };

            // The layout is checked against the vertex shader input signature taken above, so
            // element names must match that shader.
            vertLayout = new InputLayout(dev, inputSignature, inputElements);

            beginCalled = false;
 
            #region Buffer Loads
            // Rasterize states
            _rasterizerState = states.cullNone;

            // BlendingState
            _blendState = states.alphaBlend;

            // Setting the sampler state
            _samplerState = states.linearClamp;

            _depthStencilState = states.depthNone;

            // 8192 vertices hold 2048 quads, and texverts has the same limit.
            vertices = new VertPosColTex[max_verts];
            texverts = new VertPosColTex[max_verts];

            // The indices never change, so they are built once. Each quad of 4 vertices needs 6
            // indices: 8192 / 4 * 6 = 12288 = max_indices.
            indices = new short[max_indices];
            int i = 0;
            // Each pass writes two quads (8 vertices, 12 indices): (s, s+1, s+2, s+2, s+3, s) and
            // the same pattern from s+4. The highest index is 8191, which fits in the 16-bit index
            // format.
            for (int srt = 0; srt < max_verts; srt += 8)
            {
                indices[i] = (short)srt;
                i++;
                indices[i] = (short)(srt + 1);
                i++;
                indices[i] = (short)(srt + 2);
                i++;
                indices[i] = (short)(srt + 2);
                i++;
                indices[i] = (short)(srt + 3);
                i++;
                indices[i] = (short)srt;
                i++;
                indices[i] = (short)(srt + 4);
                i++;
                indices[i] = (short)(srt + 5);
                i++;
                indices[i] = (short)(srt + 6);
                i++;
                indices[i] = (short)(srt + 6);
                i++;
                indices[i] = (short)(srt + 7);
                i++;
                indices[i] = (short)(srt + 4);
                i++;
            }

            // Stride comes from the marshalled struct size, so the struct must stay sequential
            // with no extra fields the shader does not expect.
            vertexStride = System.Runtime.InteropServices.Marshal.SizeOf(typeof(VertPosColTex));
            vertexOffset = 0;

            //// vertex buffer description
            BufferDescription bdvb = new BufferDescription()
            {
                Usage = ResourceUsage.Dynamic,
                SizeInBytes = max_verts * vertexStride,
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.Write,
                StructureByteStride = vertexStride,
            };

            // create vertex buffer
            vertexBuffer = new SharpDX.Direct3D11.Buffer(dev, bdvb);

            //// Configure the vertex binding
            dvc.InputAssembler.SetVertexBuffers(0, new SharpDX.Direct3D11.VertexBufferBinding(vertexBuffer, vertexStride, vertexOffset));

            //// index buffer description
            BufferDescription bdib = new BufferDescription()
            {
                Usage = ResourceUsage.Immutable,
                SizeInBytes = max_indices * sizeof(short),
                BindFlags = BindFlags.IndexBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
            };

            // create index buffer
            DataStream isD = new DataStream(indices.Length * sizeof(short), false, true);
            // An immutable buffer can only receive its data at creation, which is why the indices
            // go through a stream first.
            isD.WriteRange<short>(indices);
            isD.Position = 0;

            indexBuffer = new SharpDX.Direct3D11.Buffer(dev, isD, bdib);

            // Configure the index buffer
            dvc.InputAssembler.SetIndexBuffer(indexBuffer, Format.R16_UInt, 0);

            // The GPU buffer keeps its own copy, so the stream can be released once the buffer
            // exists.
            isD.Dispose();
            #endregion

            #region Matrices Load
            // Default camera view
            view = Matrix.LookAtRH(default_cam, new Vector3(default_cam.X, default_cam.Y, 0f), Vector3.Down);
            
            // 45-degree perspective. This is replaced when cameraFor2D is true.
            proj = Matrix.PerspectiveFovRH((float)Math.PI / 4f, (float)viewport.Width / viewport.Height, 0.1f, 2000f);

            wrld = Matrix.Identity;

            // SharpDX uses row vectors, so world is applied first, then view, then projection.
            WorldViewProj = ViewProj = wrld * view * proj;

            origin_default = new Vector2(0.5f, 0.5f);
            // Must run before the constant buffer is filled below, so the first contents already
            // use the 2D matrices.
            if(cameraFor2D)
                Use2DCamera();
            
            // setup the Vertex Shader constant buffer
            int vsize = System.Runtime.InteropServices.Marshal.SizeOf(typeof(VS_CONSTANT_BUFFER));
            // Size comes from VS_CONSTANT_BUFFER, so that struct must meet the constant buffer
            // size rules that Direct3D 11 enforces.
            BufferDescription csbd = new BufferDescription()
            {
                Usage = ResourceUsage.Default,
                SizeInBytes = vsize,
                BindFlags = BindFlags.ConstantBuffer,
                CpuAccessFlags = CpuAccessFlags.None,
            };

            // Create constant buffer
            vs_vars.MatrixTransform = WorldViewProj;

            DataStream csds = new DataStream(vsize, true, true);
            csds.Write(vs_vars);
            csds.Position = 0;

            constantBufferVS = new SharpDX.Direct3D11.Buffer(dev, csds, csbd);

            // Configure constant buffer
            dvc.VertexShader.SetConstantBuffer(0, constantBufferVS);
            csds.Dispose();
            #endregion

            #region Font Setup

            font_depth = 0;
            // Glyphs are stored by ASCII code starting at 32 (space). Codes 33 to 127 are what
            // DrawStringFast reads.
            fd = new FontData[128 + 2];
            txwrld = wrld;
            txview = view;
            // The text matrices are snapshots taken here. Later changes to wrld, view or proj do
            // not update them.
            txproj = proj;

            // Prepare font data
            PrepareFont(FontFile, 0);
            #endregion
        }

        /// <summary>
        /// Pixel coordinates with (0,0) at the top-left and y pointing down. The depth range -2000
        /// to 2000 keeps the z values from SetDepth inside the clip volume.
        /// </summary>
        public void Use2DCamera()
        {
            proj = Matrix.OrthoOffCenterRH(0, viewport.Width, viewport.Height, 0, -2000, 2000);
            // This translation is multiplied in front of proj, so every vertex moves half a pixel
            // left and up before projection.
            Matrix cameraTranslation = Matrix.Translation(-0.5f, -0.5f, 0);
            proj = cameraTranslation * proj;
            view = Matrix.Identity;
     
            wrld = Matrix.Identity;
            ViewProj = view * proj;
            WorldViewProj = wrld * ViewProj;
        }

        /// <summary>
        /// End and EndVerts rebuild WorldViewProj from wrld, view and proj. Only the view and proj
        /// set here reach the draw.
        /// </summary>
        public void Use3DCamera()
        {
            // Default camera view
            view = Matrix.LookAtRH(default_cam, new Vector3(default_cam.X, default_cam.Y, 0f), Vector3.Down);

            proj = Matrix.PerspectiveFovRH((float)Math.PI / 4f, (float)viewport.Width / viewport.Height, 0.1f, 2000f);

            ViewProj = view*proj;
            
            WorldViewProj *= ViewProj;
        }

        /// <summary>
        /// The depth applies to the next quad only, because each draw resets z to default_depth
        /// afterwards.
        /// </summary>
        public void SetDepth(float Depth)
        {
            z = Depth;
        }

        /// <summary>
        /// The batch takes ownership of this shader: Dispose releases it.
        /// </summary>
        public void SetEffect_PS(SharpDX.Direct3D11.PixelShader psEffect)
        {
            customPS = psEffect;
        }

        // Current 2D texture
        public TextureM tex1;
        public TextureM fontTexture;
        public TextureM tex2;

        #region state

        // Current Blender State
        public SharpDX.Direct3D11.BlendState _blendState;

        // Current Sampler State
        public SharpDX.Direct3D11.SamplerState _samplerState;

        // Current Depthstencil State
        public SharpDX.Direct3D11.DepthStencilState _depthStencilState;

        // Current Rasterizer State
        public SharpDX.Direct3D11.RasterizerState _rasterizerState;
        #endregion

        /// <summary>
        /// Replaces the texture chosen in Begin. Draws already queued are rendered with whatever
        /// tex1 holds when the batch ends or flushes.
        /// </summary>
        public void SetTexture(TextureM texture) { tex1 = texture; }
        public void SetTex2_PS(TextureM texture) { tex2 = texture; }

        /// <summary>
        /// Set the world matrix to be used in this object
        /// </summary>
        /// <param name="_world">SharpDX.Matrix</param>
        public void SetWorld(Matrix _world)
        {
            wrld = _world;
        }

        // buffer limits
        const short max_verts = 8192;
        /// <summary>
        /// Equals max_verts / 4 * 6. Change both together.
        /// </summary>
        const short max_indices = 12288;

 
        float average_width;
        #region Begin, Draws and Drawtransformedtexture

        /// <summary>
        /// Adds a vertex(4) object to the draw buffer with default origin, scale value 1
        /// </summary>
        /// <param name="sourceRect">(optional) division of image, null to use whole image</param>
        /// <param name="pos">position across the X/Y plane</param>
        /// <param name="origin">origin point to spin from</param>
        /// <param name="scale">magnify object</param>
        /// <param name="rot">roatate object</param>
        /// <param name="color">color to use</param>
        
        ///The only option needed instead of null is sourceRect
        public void Draw(Rectangle sourceRect, Vector2 pos, Vector2 origin, Vector2 scale, float rot, Color color, FlipEffect flip = FlipEffect.None)
        {
            // The same color is passed for all four corners, and all corner offsets are zero, so
            // the quad stays a plain rectangle.
            Draw(sourceRect, pos, origin, scale, rot, 0, 0, 0, 0, 0, 0, 0, 0, color, color, color, color, flip);
        }

        /// <summary>
        /// Adds a vertex(4) object to the draw buffer with default origin and is centered
        /// with scale and rotation
        /// </summary>
        /// <param name="sourceRect">(optional) division of image, null to use whole image</param>
        /// <param name="pos">position across the X/Y plane</param>
        /// <param name="scale">magnify object</param>
        /// <param name="rot">roatate object</param>
        /// <param name="color">color to use</param>
        ///The only option needed instead of null is sourceRect
        public void Draw(Rectangle sourceRect, Vector2 pos, Vector2 scale, float rot, Color color, FlipEffect flip = FlipEffect.None)
        {
            // The origin is taken from the whole texture size, not from sourceRect. For example, a
            // 64x32 texture gives (32, 16) with the default (0.5, 0.5).
            Vector2 origin = new Vector2(tex1.width * origin_default.X, this.tex1.height * origin_default.Y);
            Draw(sourceRect, pos, origin, scale, rot, 0, 0, 0, 0, 0, 0, 0, 0, color, color, color, color, flip);
        }

        /// <summary>
        /// Adds a vertex(4) object to the draw buffer with default origin, scale value 1 and each vertex corner can be offset
        /// </summary>
        /// <param name="sourceRect">(optional) division of image, null to use whole image</param>
        /// <param name="pos">position across the X/Y plane</param>
        /// <param name="origin">origin point to spin from</param>
        /// <param name="scale">magnify object</param>
        /// <param name="rot">roatate object</param>
        /// <param name="x..y">number of pixels each vertex corner is </param>
        /// <param name="COLOR">Color to use on the incomming image</param>
        public void Draw(Rectangle sourceRect, Vector2 pos, Vector2 origin, Vector2 scale, float rot, int x1off, int y1off, int x2off, int y2off, int x3off, int y3off, int x4off, int y4off, 
                         Color c1, Color c2, Color c3, Color c4, FlipEffect flip = FlipEffect.None)
        {
            // Without Begin, no texture is set and the counters are not reset, so the quad is
            // dropped.
            if (!beginCalled)
            {
                OutputWindow.Report(this, "BEGIN not called before batch Draw. Draw aborted.\n");
                return;
            }

            float width;
            float height;
            float originX;
            float originY;

            // scale
            if (scale.X != 1.0f || scale.Y != 1.0f)
            {
                // A source rectangle of size zero falls back to the full texture size, but only in
                // this scaled branch.
                width = sourceRect.Width * scale.X;
                height = sourceRect.Height * scale.Y;

                if (width == 0 || height == 0) { width = tex1.width * scale.X; height = tex1.height * scale.Y; }

                // The origin and the corner offsets scale with the sprite, so a distortion keeps
                // its shape at any scale.
                originX = origin.X * scale.X;
                originY = origin.Y * scale.Y;

                float x1offScaled = x1off * scale.X;
                float y1offScaled = y1off * scale.Y;
                float x2offScaled = x2off * scale.X;
                float y2offScaled = y2off * scale.Y;
                float x3offScaled = x3off * scale.X;
                float y3offScaled = y3off * scale.Y;
                float x4offScaled = x4off * scale.X;
                float y4offScaled = y4off * scale.Y;
                // Example: pos (100,50), width 40, height 20, all offsets 0 gives corners
                // (100,50), (140,50), (140,70), (100,70).
                x1 = pos.X + x1offScaled;
                y1 = pos.Y + y1offScaled;
                x2 = pos.X + width + x2offScaled;
                y2 = pos.Y + y2offScaled;
                x3 = pos.X + width + x3offScaled;
                y3 = pos.Y + height + y3offScaled;
                x4 = pos.X + x4offScaled;
                y4 = pos.Y + height + y4offScaled;
            }
            else
            {
                // no scale
                width = sourceRect.Width;
                height = sourceRect.Height;

                originX = origin.X;
                originY = origin.Y;

                // Without scaling, width and height come straight from sourceRect, so it must not
                // be empty here.
                x1 = pos.X + x1off;
                y1 = pos.Y + y1off;
                x2 = pos.X + width + x2off;
                y2 = pos.Y + y2off;
                x3 = pos.X + width + x3off;
                y3 = pos.Y + height + y3off;
                x4 = pos.X + x4off;
                y4 = pos.Y + height + y4off;
            }
            
            // roate
            if (rot != 0f)
            {
                //adjust x1,y1 and x2,y2
                // translate point to rotate about the centre
                float translateX = pos.X + originX;
                // The pivot is pos plus the (scaled) origin, not the centre of the quad.
                float translateY = pos.Y + originY;
                //translate point back to origin:

                float cosres = (float)Math.Cos(rot);
                // Standard 2D rotation. With y pointing down, a positive angle turns clockwise on
                // screen. Example: offset (10,0) at rot = PI/2 becomes (0,10).
                float sinres = (float)Math.Sin(rot);

                float X1 = x1 - translateX;
                float Y1 = y1 - translateY;
                x1 = translateX + X1 * cosres - Y1 * sinres;
                y1 = translateY + X1 * sinres + Y1 * cosres;

                float X2 = x2 - translateX;
                float Y2 = y2 - translateY;
                x2 = translateX + X2 * cosres - Y2 * sinres;
                y2 = translateY + X2 * sinres + Y2 * cosres;

                X2 = x3 - translateX;
                Y2 = y3 - translateY;
                x3 = translateX + X2 * cosres - Y2 * sinres;
                y3 = translateY + X2 * sinres + Y2 * cosres;

                X1 = x4 - translateX;
                Y1 = y4 - translateY;
                x4 = translateX + X1 * cosres - Y1 * sinres;
                y4 = translateY + X1 * sinres + Y1 * cosres;
            }
            // texture values
            // UVs are in the range 0 to 1 of tex1. Example: a rect at x 32, width 32 on a 128-wide
            // texture gives u1 = 0.25 and u2 = 0.5.
            u1 = (float)sourceRect.X / tex1.width;
            v1 = (float)sourceRect.Y / tex1.height;
            u2 = (float)(sourceRect.X + sourceRect.Width) / tex1.width;
            v2 = (float)(sourceRect.Y + sourceRect.Height) / tex1.height;

            
                if ((flip & FlipEffect.FlipVertically) != 0)
                {
                    float temp = v2;
                    v2 = v1;
                    v1 = temp;
                }
                
                if ((flip & FlipEffect.FlipHorizontally) != 0)
                {
                    float temp = u2;
                    u2 = u1;
                    u1 = temp;
                }
           
            // colors

            Vector4 v1color = c1.ToVector4();
            // Only c1 is written, to all four vertices.
            vertices[vertex_count].Position = new Vector3(x1, y1, z);
            vertices[vertex_count].TextureCoordinate = new Vector2(u1, v1);
            vertices[vertex_count].Color = v1color;
            vertex_count++;
            
            // 2
            vertices[vertex_count].Position = new Vector3(x2, y2, z);
            vertices[vertex_count].TextureCoordinate = new Vector2(u2, v1);
            vertices[vertex_count].Color = v1color;
            vertex_count++;

            // 3
            vertices[vertex_count].Position = new Vector3(x3, y3, z);
            vertices[vertex_count].TextureCoordinate = new Vector2(u2, v2);
            vertices[vertex_count].Color = v1color;
            vertex_count++;
            // 4
            vertices[vertex_count].Position = new Vector3(x4, y4, z);
            vertices[vertex_count].TextureCoordinate = new Vector2(u1, v2);
            vertices[vertex_count].Color = v1color;
            vertex_count++;
            
            // Vertex counts are multiples of 4, so this fires when the count reaches 8192. The
            // full buffer is drawn and the batch carries on. EndVerts clears beginCalled, so it is
            // set back here.
            if (vertex_count + 1 >= max_verts)
            {
                EndVerts();
                beginCalled = true;
                vertex_count = 0;
            }
            // This reset is what makes SetDepth last for only one quad.
            z = default_depth;
        }

        /// <summary>
        /// Create a quad for this sprite in many any shape
        /// Best next step is to make the origin lie within this new data
        /// </summary>
        /// <param name="sourceRect"></param>
        /// <param name="scene_origin"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="p3"></param>
        /// <param name="p4"></param>
        /// <param name="c1"></param>
        /// <param name="flip"></param>
        public void DrawTransformedVertices(Rectangle sourceRect, Vector2 scene_origin, Vector2 p1, Vector2 p2, Vector2 p3, Vector2 p4, Color c1, FlipEffect flip = FlipEffect.None)
        {
            if (!beginCalled)
            {
                OutputWindow.Report(this, "BEGIN not called before Batch Draw. Draw aborted.\n");
                return;
            }

            // p1 to p4 are offsets from scene_origin. Give them in the order top-left, top-right,
            // bottom-right, bottom-left so the UV corners line up.
            p1 += scene_origin;
            p2 += scene_origin;
            p3 += scene_origin;
            p4 += scene_origin;

            // texture values
            u1 = (float)sourceRect.X / tex1.width;
            v1 = (float)sourceRect.Y / tex1.height;
            u2 = (float)(sourceRect.X + sourceRect.Width) / tex1.width;
            v2 = (float)(sourceRect.Y + sourceRect.Height) / tex1.height;

            if ((flip & FlipEffect.FlipVertically) != 0)
            {
                float temp = v2;
                v2 = v1;
                v1 = temp;
            }

            if ((flip & FlipEffect.FlipHorizontally) != 0)
            {
                float temp = u2;
                u2 = u1;
                u1 = temp;
            }

            
            // using just 1 color now
            Vector4 v1color = c1.ToVector4();
            // The quad goes straight into the buffer without scale or rotation. Any point layout
            // is accepted, but crossing edges will produce a twisted quad.
            vertices[vertex_count].Position = new Vector3(p1.X, p1.Y, z);
            vertices[vertex_count].TextureCoordinate = new Vector2(u1, v1);
            vertices[vertex_count].Color = v1color;
            vertex_count++;

            // 2
            vertices[vertex_count].Position = new Vector3(p2.X, p2.Y, z);
            vertices[vertex_count].TextureCoordinate = new Vector2(u2, v1);
            vertices[vertex_count].Color = v1color;
            vertex_count++;

            // 3
            vertices[vertex_count].Position = new Vector3(p3.X, p3.Y, z);
            vertices[vertex_count].TextureCoordinate = new Vector2(u2, v2);
            vertices[vertex_count].Color = v1color;
            vertex_count++;

            // 4
            vertices[vertex_count].Position = new Vector3(p4.X, p4.Y, z);
            vertices[vertex_count].TextureCoordinate = new Vector2(u1, v2);
            vertices[vertex_count].Color = v1color;
            vertex_count++;
            
            if (vertex_count + 1 >= max_verts)
            {
                EndVerts();
                beginCalled = true;
                vertex_count = 0;
            }
            z = default_depth;
        }
        #endregion

        #region Begin, End

        /// <summary>
        /// Start batch with default BlendState , SamplerState, DepthStencilState and RasterizerState values.
        /// </summary>
        /// <param name="texture">TextureM</param>
        public void Begin(TextureM texture, SharpDX.Direct3D11.BlendState blendState)
        {
            // This overload uses the wrap sampler and keeps the current world matrix.
            Begin(texture, blendState, states.linearWrap, states.depthNone, wrld);
        }

        /// <summary>
        /// Prepare batch for render, set its states before drawing
        /// Leave state _ if you would like to define your own. This uses the batch defaults
        /// </summary>
        /// <param name="texture">TextureM</param>
        /// <param name="blendState">BlendState </param>
        /// <param name="samplerState">SamplerState</param>
        /// <param name="depthStencilState">DepthStencilState</param>
        /// <param name="world">Matrix world</param>
        public void Begin(TextureM texture, SharpDX.Direct3D11.BlendState blendState,
                        SharpDX.Direct3D11.SamplerState samplerState, SharpDX.Direct3D11.DepthStencilState depthStencilState, Matrix world)
        {
            
            // Without a texture the batch is never opened, and every later Draw in this batch is
            // rejected.
            if (texture == null)
            {
                OutputWindow.Report(this, "Batch Begin aborted because texture == null");
                return;
                
            }
            // A second Begin is ignored, so the first texture and states stay in force.
            if(beginCalled)
            {
                OutputWindow.Report(this, "Batch Begin already called.");
                return;
            }
            
            tex1 = texture;
            wrld = world;
            // Null arguments fall back to alpha blend, linear clamp and no depth test.
            if (blendState == null) _blendState = states.alphaBlend; 
            else
           _blendState = blendState;

            if (samplerState == null)
                _samplerState = states.linearClamp; 
                else
                _samplerState = samplerState;

            if (depthStencilState == null) _depthStencilState = states.depthNone; 
            else 
            _depthStencilState = depthStencilState;
            
            
           // _rasterizerState is always cullnone
            vertex_count = 0;
            // Both counters reset here, so any geometry left over from an aborted batch is
            // discarded.
            texvert_count = 0;
          
            beginCalled = true;
        }
        

        /// <summary>
        /// Sets the appropriate buffers, resources, states and options required
        /// for this batch of vertices. Renders and begin text if required too
        /// </summary>
        public void End()
        {
            if (!beginCalled)
            {
                OutputWindow.Report(this, "call to END without begin called. Aborting End.");
                return;
            }

            // At least one quad is needed. Fewer than 3 vertices cannot form a triangle.
            if (vertex_count >= 3)
            {
                Setup();

                // Draw texture vertices

                // number of indices to draw
                int indexCount = (vertex_count / 2) * 3;

                // DrawIndexed takes an index count: 4 vertices make 6 indices, so 8 vertices give
                // 8/2*3 = 12.
                DataStream vds;
                // WriteDiscard hands back fresh memory, so the upload does not wait on earlier
                // draws that still read this buffer.
                dvc.MapSubresource(vertexBuffer, MapMode.WriteDiscard, SharpDX.Direct3D11.MapFlags.None, out vds);
                vds.WriteRange(vertices, 0, vertex_count);
                dvc.UnmapSubresource(vertexBuffer, 0);
                vds.Dispose();

                // Recomputed on every flush, so SetWorld and camera changes made during the batch
                // apply here.
                WorldViewProj = ViewProj = wrld * view * proj;

                // Update transform matrix
                vs_vars.MatrixTransform = WorldViewProj;

                dvc.UpdateSubresource(ref WorldViewProj, constantBufferVS);

                dvc.VertexShader.SetConstantBuffer(0, constantBufferVS);

                dvc.VertexShader.Set(VS);

                // A custom pixel shader may also sample tex2 at slot 1. The built-in shader only
                // gets tex1.
                if (customPS != null)
                {
                    dvc.PixelShader.Set(customPS);

                    // Set texture or textures if more are needed
                    dvc.PixelShader.SetShaderResource(0, tex1.ResourceView);
                    if (tex2 != null)
                        dvc.PixelShader.SetShaderResource(1, tex2.ResourceView);
                }
                else
                {
                    dvc.PixelShader.Set(PS);

                    dvc.PixelShader.SetShaderResource(0, tex1.ResourceView);
                }

                dvc.PixelShader.SetSampler(0, _samplerState);
                dvc.DrawIndexed(indexCount, 0, 0);

            }




           // Text is drawn after sprites because it overwrites the same vertex buffer, which
           // places text on top.
           if(texvert_count > 0)
             EndText();


            // The flag is cleared last because EndText also requires it to be set.
            beginCalled = false;
        }

        /// <summary>
        /// Sets the appropriate buffers, resources, states and options required
        /// for this batch of vertices. Drawm into vertex_buffer. Must be called
        /// only if EndText() has been called after drawing tecture vertices.
        /// </summary>
        public void EndVerts()
        {
            if (!beginCalled)
            {
                OutputWindow.Report(this, "call to END without begin called. Aborting End (Verts).");
                return;
            }

            // The flag is cleared even when nothing is drawn, so a caller inside a batch must set
            // it again.
            beginCalled = false;

            // Fewer than 3 vertices means no quad was queued.
            if (vertex_count < 3)
                return;

            Setup();

            // Draw texture vertices

            // number of indices to draw
            int indexCount = (vertex_count / 2) * 3;

            DataStream vds;
            dvc.MapSubresource(vertexBuffer, MapMode.WriteDiscard, SharpDX.Direct3D11.MapFlags.None, out vds);
            vds.WriteRange(vertices, 0, vertex_count);
            dvc.UnmapSubresource(vertexBuffer, 0);
            vds.Dispose();

            WorldViewProj = ViewProj = wrld * view * proj;

            // Update transform matrix
            vs_vars.MatrixTransform = WorldViewProj;
            
            dvc.UpdateSubresource(ref WorldViewProj, constantBufferVS);

            dvc.VertexShader.SetConstantBuffer(0, constantBufferVS);

            dvc.VertexShader.Set(VS);

            if (customPS != null)
            {
                dvc.PixelShader.Set(customPS);

                // Set texture or textures if more are needed
                dvc.PixelShader.SetShaderResource(0, tex1.ResourceView);
                if (tex2 != null)
                    dvc.PixelShader.SetShaderResource(1, tex2.ResourceView);
            }
            else
            { 
            dvc.PixelShader.Set(PS);
            
            dvc.PixelShader.SetShaderResource(0, tex1.ResourceView);
            }
        
            dvc.PixelShader.SetSampler(0, _samplerState);
            dvc.DrawIndexed(indexCount, 0, 0);
        }

        /// <summary>
        /// Sets the appropriate buffers with a font texture and renders the text in the text_veritics array
        /// </summary>
        public void EndText()
        {
            if (!beginCalled)
            {
                System.Console.WriteLine("call to ENDText without begin called. Aborting End.");
                return;
            }
            // At least one glyph quad is needed. Spaces and control characters add none.
            if (texvert_count < 3)
                return;

            // If a sprite draw already ran Setup, the pipeline is still configured for it.
            if (vertex_count < 3) Setup();

            // number of indices to draw
            int textIndexCount = (texvert_count / 2) * 3;

            // This replaces any sprite vertices in the shared buffer, so sprite drawing must be
            // finished first.
            DataStream textds;
            dvc.MapSubresource(vertexBuffer, MapMode.WriteDiscard, SharpDX.Direct3D11.MapFlags.None, out textds);
            textds.WriteRange(texverts, 0, texvert_count);
            dvc.UnmapSubresource(vertexBuffer, 0);
            textds.Dispose();

            Matrix temp_WorldViewProj = txwrld * txview * txproj;
            
            // Update transform matrix
            vs_vars.MatrixTransform = temp_WorldViewProj;

            dvc.UpdateSubresource(ref temp_WorldViewProj, constantBufferVS);

            // Text always uses the built-in shader and the font texture, even when a custom shader
            // is set.
            dvc.PixelShader.Set(PS);
            dvc.PixelShader.SetShaderResource(0, fontTexture.ResourceView);

            dvc.PixelShader.SetSampler(0, _samplerState);
            dvc.DrawIndexed(textIndexCount, 0, 0);
           
        }

        /// <summary>
        /// Use this function to setup the common Blend, Depthstencil Rasterizer and Samplers
        /// </summary>
        public void Setup()
        {
            // Fills in only the missing states. A null blend state gets non-premultiplied here,
            // which differs from the alpha blend chosen in Begin.
            if (_blendState == null)    _blendState = states.nonPremultiplied;
            if (_depthStencilState == null) _depthStencilState = states.depthNone;
            if (_rasterizerState == null)   _rasterizerState = states.cullNone;
            if (_samplerState == null)  _samplerState = states.linearClamp;

            // A sample mask of -1 enables all samples.
            dvc.OutputMerger.SetBlendState(_blendState, null, -1);
            dvc.OutputMerger.SetDepthStencilState(_depthStencilState, 0);
            dvc.Rasterizer.State = _rasterizerState;
            dvc.PixelShader.SetSampler(0, _samplerState);

            
                // The input assembler is bound again on every flush, since other drawing may have
                // changed it since the constructor.
                dvc.InputAssembler.PrimitiveTopology = PrimitiveTopology.TriangleList;
                dvc.InputAssembler.InputLayout = vertLayout;
                dvc.InputAssembler.SetVertexBuffers(0, new SharpDX.Direct3D11.VertexBufferBinding( vertexBuffer, vertexStride, vertexOffset));
                dvc.InputAssembler.SetIndexBuffer(indexBuffer, Format.R16_UInt, 0);
            
        }

        #endregion

        #region font_stuff
        /// <summary>
        /// Set new font size to use in draw functions
        /// </summary>
        public float Default_Font_Size
        {
            get { return default_font_size; }
            set
            {
                default_font_size = value;
                // Spacing is derived from the space glyph (index 32). The -2 on height matches the
                // line height used in DrawStringFast.
                text_h_space = (this.fd[32].Right - this.fd[32].Left) * default_font_size;
                text_v_space = (this.fd[32].Bottom - this.fd[32].Top - 2) * default_font_size;
            }
        }

        /// <summary>
        /// Measure the approximate width of a sentence which has no new lines
        /// whitespace. The width is based on the stored font texture loaded
        /// </summary>
        /// <param name="text">string of text to measure</param>
        /// <returns>An approximate Vector2 with the length of the text based on the fonst span and scale</returns>
        public Vector2 MeasureStringFast(string text)
        {
            // scale
            float h_scaled = text_h_space * 0.25f;
            // Example: average_width 20, size 0.5, space width 16 gives text_h_space 8. Ten
            // characters then measure 10*20*0.25 + 2*10 + 4 = 74.
            float scale = default_font_size * 0.5f;

            Vector2 width = new Vector2(1, fd[32].Height * default_font_size);

            width.X = text.Length * average_width;
            width.X *= scale;
            width.X += h_scaled * text.Length + (text_h_space * 0.5f);
            return width;
        }

        public float Average_Width
        {
            get { return average_width; }
        }

        /// <summary>
        /// Called on drawtext initiation. Loads in font texture and prepares it to be used.
        /// </summary>
        /// <param name="FontFileName"> Font sheet to load</param>
        /// <param name="fontType">no use yet</param>
        public void PrepareFont(string FontFileName, int fontType = 0)
        {
            // This texture is the one the GPU renders with. A second load below is made only so
            // the pixels can be read on the CPU.
            fontTexture = new TextureM();
            fontTexture.LoadTexture(dev, FontFileName);

            if (fontTexture == null)
            {
                OutputWindow.Report(this, "Unable to prepare font texture");
                return;
            }

                    // A staging copy is needed because GPU texture memory cannot be read directly
                    // from the CPU.
                    Texture Tex = Texture.Load(this.gfx, FontFileName, TextureFlags.ShaderResource, ResourceUsage.Dynamic);
                    Image image = Image.New(Tex.Description);
                    Texture stagingTexture = Tex.ToStaging();
                    Tex.GetData(stagingTexture, new DataPointer(image.DataPointer, image.TotalSizeInBytes), 0, 0, false);

                    PixelBuffer pb = image.PixelBuffer[0];

                    int tex_w = fontTexture.width;
                    int tex_h = fontTexture.height;

                    int font_height = 49;
                    if (fontType == 0)
                    {
                        font_height = 49;
                    }
                    Color color;
                    
                    #region FontPrep
                    
                    int i = 32;
                    int x = 0;
                    int y = 1;
                    bool jump = false;
                    bool atEnd = false;

                    // Get font height
                    average_width = 1;
                    // Walks down pixel column 3 from row 2 until the first pure-green marker
                    // pixel. That row sets the height shared by all glyphs.
                    bool loopBreak = false;
                    do
                    {
                        y++;
                        color = pb.GetPixel<Color>(3, y);
                        // A marker is near-pure green: R below 5, G above 249, B below 5. Anything
                        // else counts as glyph pixels.
                        if (color.R < 5 && color.G > 249 && color.B < 5)
                        {
                            loopBreak = true;
                        }
                        if (y >= tex_h - 1)
                        {
                            loopBreak = true;
                            OutputWindow.Report(this, "Error finding font hieght");
                        }
                    } while (!loopBreak);
                    // Example: a marker found at y = 51 gives font_height 49.
                    font_height = y - 2;
                  
                    // Iterate font characters from tex_data
                    y = 4;
                    // Glyphs are read left to right along rows that start at y = 4, and are
                    // assigned in order to codes 32, 33, and so on. The sheet order must therefore
                    // follow ASCII from space.
                    atEnd = false;
                    do
                    {
                        // Green pixels are the gaps between glyphs and are skipped.
                        color = pb.GetPixel<Color>(x, y);

                        // While still transparent
                        if (color.R < 5 && color.G > 249 && color.B < 5)
                            x++;
                        else
                        {
                            // The first non-green pixel starts a glyph. Left and Top are inset to
                            // leave border pixels out of the glyph.
                            fd[i].Left = x + 1;
                            fd[i].Top = y - 2;
                            loopBreak = false;

                            // Move forward to find end of character
                            do
                            {
                                // Walks right to the next marker or to the edge of the sheet.
                                // Reaching the edge forces a move to the next row.
                                x++;

                                color = pb.GetPixel<Color>(x, y);

                                if (color.R < 5 && color.G > 249 && color.B < 5)
                                {
                                    loopBreak = true;
                                }
                                if (x >= tex_w - 1)
                                {
                                    loopBreak = true;
                                    jump = true;
                                }
                            } while (!loopBreak);

                            // Example: a glyph that starts at x = 10 with the next marker at x =
                            // 30 gives Left 11, Right 28 and Width 17.
                            fd[i].Right = x - 2;
                            // -4 cause of 2 more checks down below 
                            fd[i].Bottom = y - 4 + font_height;
                            fd[i].Width = fd[i].Right - fd[i].Left;
                            fd[i].Height = fd[i].Bottom - fd[i].Top;
                            average_width += fd[i].Width;
                            // Half the width: DrawStringFast uses it as the half-extent either
                            // side of the glyph centre.
                            fd[i].HalfWidth = fd[i].Width * 0.5f;
                            // The index stops rising at 130, so extra glyphs on the sheet cannot
                            // write past fd.
                            if (i < 128 + 2)
                                i++;
                            else
                                OutputWindow.Report(this, "index too high for font. {0} ", i);
                        }

                        // Jump to next layer
                        if (x >= tex_w - 1 || jump)
                        {
                            // The next row starts at x = 1, one full glyph height plus 2 marker
                            // pixels lower.
                            jump = false;
                            x = 1;
                            y = y + font_height + 2;


                            if (y >= tex_h)
                                atEnd = true;
                        }

                        // Scanning ends once code 127 is filled, or when the rows run off the
                        // bottom of the sheet.
                        if (i > 127) // font is only 0-127 ASCII chars
                            atEnd = true;
       
                        // Stop loop at right time
                    } while (!atEnd);

                    // The same spacing formulas as the Default_Font_Size setter, applied with the
                    // current size.
                    text_h_space = (fd[32].Right - fd[32].Left) * default_font_size;
                    text_v_space = (fd[32].Bottom - fd[32].Top - 2) * default_font_size;

                    // Divides by a fixed 95, whatever number of glyphs was actually found. The sum
                    // also starts at 1, not 0.
                    average_width /= 95.0f;
                    

                    stagingTexture.Dispose();
                    image.Dispose();
                    Tex.Dispose();
                    #endregion

        }

        /// <summary>
        /// Draw a default font string faster than DrawString.
        /// EndText() should be called after this to render it
        /// </summary>
        /// <param name="text">new font string to have made</param>
        /// <param name="pos">Vector2 position in the window</param>
        /// <param name="color">color of the sentence</param>
        public void DrawStringFast(string text, Vector2 pos, Color color)
        {
            if (!beginCalled)
            {
                OutputWindow.Report(this, "Can't DrawString. Begin not set.");
                return;
            }

            if (string.IsNullOrEmpty(text))
                return;
            
            // The first glyph centre is placed half an average width right of pos, because glyph
            // quads extend both ways from destX.
            float destX = pos.X + (average_width * 0.5f);
            float destY = pos.Y;

            // The advance is the same for every character. Example: average_width 20, space width
            // 16, size 0.5 gives (20 + 8) * 0.5 * 0.5 = 7.
            float letterspace = (average_width + fd[32].Width * 0.5f) * default_font_size * 0.5f;
            // The line step for LF and CR. A CRLF pair therefore moves down two lines.
            float line_height = (this.fd[32].Bottom - this.fd[32].Top - 2) * default_font_size;

            float w, h, x1, x2, y1, y2;

            float wpx = 1.0f / this.fontTexture.width;
            float hpx = 1.0f / this.fontTexture.height;

            // height is same for all
            h = this.fd[32].Height * default_font_size;

            // 
            int i = 0;
            int j = 0;
            do
            {
                // no error checking cause ASCII 128 chars only
                char c = text[i];
                // Codes 10 and 13 start a new line at pos.X. Other codes below 33 or above 127,
                // including space, only advance, so fd entries are read only for 33 to 127.
                j = c;

                // new line char:
                if (j == 10 || j == 13)
                {
                    destX = pos.X;
                    destY += line_height;
                    i++;
                }
                else if (j<33 || j>127)
                {
                    destX += letterspace;
                    i++;
                }
                else
                {

                    // Every glyph is drawn at the height of the space glyph. Only the width varies
                    // per glyph.
                    w = fd[j].HalfWidth * default_font_size;

                    // Glyph bounds in pixels are turned into 0-to-1 UVs of the font sheet.
                    x1 = fd[j].Left * wpx;
                    y1 = fd[j].Top * hpx;
                    x2 = fd[j].Right * wpx;
                    y2 = fd[j].Bottom * hpx;

                    Vector4 v1color;

             
                    // Each glyph is a quad centred on destX, spanning w to either side and h
                    // downward. Corners are in the same order as sprite quads, so the shared index
                    // pattern fits.
                    v1color = color.ToVector4();


                    // Select triangle to render to
                    texverts[texvert_count].Position = new Vector3(destX - w, destY, font_depth);
                    texverts[texvert_count].TextureCoordinate = new Vector2(x1, y1);
                    texverts[texvert_count].Color = v1color;
                    texvert_count++;

                    texverts[texvert_count].Position = new Vector3(destX + w, destY, font_depth);
                    texverts[texvert_count].TextureCoordinate = new Vector2(x2, y1);
                    texverts[texvert_count].Color = v1color;
                    texvert_count++;

                    texverts[texvert_count].Position = new Vector3(destX + w, destY + h, font_depth);
                    texverts[texvert_count].TextureCoordinate = new Vector2(x2, y2);
                    texverts[texvert_count].Color = v1color;
                    texvert_count++;

                    texverts[texvert_count].Position = new Vector3(destX - w, destY + h, font_depth);
                    texverts[texvert_count].TextureCoordinate = new Vector2(x1, y2);
                    texverts[texvert_count].Color = v1color;
                    texvert_count++;

                    // check buffer limit
                    if (texvert_count + 1 >= max_verts)
                    {
                        // The text buffer flushes at 8192 vertices, just like sprites. EndText
                        // does not clear beginCalled.
                        EndText();
                        beginCalled = true;
                        texvert_count = 0;
                    }
                    destX += letterspace;
                    i++;
                }

            } while (i < text.Length);
        }
        #endregion

        #region Draw Line
        /// <summary>
        /// Draw a line from start to end with thickness.
        /// Must be surrounded by Batch begin(mytex) and batch end();
        /// </summary>
        /// <param name="pixel">Reference SharpDX.Rectangle with width and height = 1 perferably. Just a variable no rectangle needed really</param>
        /// <param name="start">Vector2 of starting point</param>
        /// <param name="end">Vector2 of ending point</param>
        /// <param name="color">Color to draw in </param>
        /// <param name="thickness">Default: 2. Thickness points for thicker arrow</param>
        public void DrawLine(Rectangle pixel, Vector2 start, Vector2 end, Color color, float thickness = 2f)
        {
            // Example: start (0,0), end (30,40) gives length 50 and an angle of atan2(40,30),
            // about 0.927 rad.
            Vector2 delta = end - start;
            float angle = (float)Math.Atan2(delta.Y, delta.X);
            // Forcing a 1x1 source makes the scale equal the line's pixel size: length by
            // thickness.
            if (pixel.Width != 1 || pixel.Height != 1)
            {
                pixel.Width = 1;
                pixel.Height = 1;
            }
            // The origin (0, 0.5) is scaled to (0, thickness/2), so the line is centred across its
            // thickness at start and rotates about that point.
            Draw(pixel, start, new Vector2(0, 0.5f), new Vector2(delta.Length(), thickness), angle, color, FlipEffect.None);
        }
        #endregion

        #region IDisposable Support

        /// <summary>
        /// Dispose of resources
        /// </summary>
        /// <param name="disposing">Wether this is being called after the dispose() method is called by the developper</param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls, including the finalizer after Dispose, do nothing.
            if (disposed)
                return;

            if (vertLayout != null)
            {
                vertLayout.Dispose();
                vertLayout = null; 
            }

            if (VS != null)
            {
                VS.Dispose();
                VS = null;
            }
            if (PS != null)
            {
                PS.Dispose();
                PS = null;
            }

            if (vertexBuffer != null)
            {
                vertexBuffer.Dispose();
                vertexBuffer = null; 
            }
            if (indexBuffer != null)
            {
                indexBuffer.Dispose(); 
                indexBuffer = null; 
            }
            // A shader handed in through SetEffect_PS is released here too, so the caller must not
            // keep using it afterwards.
            if (customPS != null) 
            { 
                customPS.Dispose();
                customPS = null; 
            }

            if (constantBufferVS != null)
            {
                constantBufferVS.Dispose();
                constantBufferVS = null;
            }

            // The flag is set only after every release above has run.
            disposed = true;
        }

        ~SpriteBatchDistort()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(false);
        }

        // This code added to correctly implement the disposable pattern.
        /// <summary>
        /// Used to Dispose the resources used by this object and allow the
        /// garbage collectors to finish their work.
        /// Must be called after the storage for these resources has ended.
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            // Resources are already released, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }



        #endregion
    }
}
