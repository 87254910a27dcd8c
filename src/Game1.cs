/*
 * Sets up a Direct3D 11 device, swap chain and window, then runs a loop that moves one animated
 * sprite character with the keyboard and draws each frame in two passes: the background, character
 * and help text go into an offscreen render target, then that target is drawn to the back buffer
 * through an underwater pixel shader. Calls must come as constructor, Init, Load, Run, then
 * Unload, because Load fills the character slot that Init sizes and creates the input that Update
 * reads. The device, context, batches and render states are shared fields used by every stage.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Windows;
using SharpDX.DXGI;
using SharpDX.Toolkit.Graphics;

using System.Windows.Forms;
using System.Diagnostics;

using Device = SharpDX.Direct3D11.Device;
using Texture2D = SharpDX.Direct3D11.Texture2D;
using Key = SharpDX.DirectInput.Key;


namespace LanlaVan
{
    public class Game1
    {
        private const int SCREENWIDTH  = 1024;
        private const int SCREENHEIGHT = 768;
        private const bool FULLSCREEN = false;
		private const bool DEPTH = false;

        private RenderForm renderForm;
        private SwapChain swapChain;
        private Device dev;
        private DeviceContext dvc;
        private RenderTargetView BackBuff_RendTargView;
        private Viewport viewport;

        private GraphicsDevice graphics;
        private SpriteBatch spriteBatch;
        private ShaderResourceView backgroundView;      

        // Other Variables
        private Input inp;
        private TextureM background;
        private FenteviaEffect waterPS; 
        private RenderTargetM renderTarg;

        private Vector2 pos; 
        private Vector2 rescale;           
        private FenteviaMotion fentevia;
        private FenteviaPlayer[] characters;
        /// <summary>
        /// Working resolution taken from the constants, used for the swap chain, viewport, render
        /// target and full-screen draw rectangles.
        /// </summary>
        private int   SWidth   = SCREENWIDTH;
        private int   SHeight  = SCREENHEIGHT;
        private RenderStates states  = null;
        private SpriteBatchDistort distortBatch = null;
        /// <summary>
        /// True while facing right, which the Right arrow sets; it is passed to SetAnimation and
        /// copied onto the character every frame.
        /// </summary>
        bool flip = false;

        private enum motion { none, walk, run, jump, idle}
        private motion hero_motion      = motion.idle;
        /// <summary>
        /// Starts at none, which hero_motion never takes, so the first focused Update always sees a
        /// change and sets the animation for the current motion.
        /// </summary>
        private motion last_hero_motion = motion.none;

        public Game1()
        {
            renderForm = new RenderForm("FenteviaSharpDX");
            renderForm.ClientSize = new System.Drawing.Size(SCREENWIDTH, SCREENHEIGHT);
            renderForm.StartPosition = FormStartPosition.CenterScreen;
        }

        public void Init()
        {
            dev = new Device(DriverType.Hardware, DeviceCreationFlags.Debug);

            // Create swap chain
            var desc = new ModeDescription(SWidth, SHeight, new Rational(60, 1), Format.R8G8B8A8_UNorm);
            // One windowed buffer with no multisampling (count 1, quality 0), discarded after each
            // present.
            var swapDesc = new SwapChainDescription()
            {
                BufferCount = 1,
                Flags = SwapChainFlags.None,
                IsWindowed = true,
                ModeDescription = desc,
                OutputHandle = renderForm.Handle,           
                SampleDescription = new SampleDescription(1, 0),// Sample = 1, Quality = 0
                SwapEffect = SwapEffect.Discard,
                Usage = Usage.RenderTargetOutput
            };
            // The first device is released here because CreateWithSwapChain returns a new device
            // through the same field, replacing the reference.
            dev.Dispose();
            Device.CreateWithSwapChain(DriverType.Hardware, DeviceCreationFlags.None, swapDesc,  out dev, out swapChain);

            // The immediate context does all target and viewport binding, both here and in Draw.
            dvc = dev.ImmediateContext;

            // Create a render target view -- we’ll need this since we need to be able to bind
            // our swap chain’s back buffer as a render target.
            using (Texture2D backBuffer = swapChain.GetBackBuffer<Texture2D>(0))
                BackBuff_RendTargView = new RenderTargetView(dev, backBuffer);

            dvc.OutputMerger.SetRenderTargets(BackBuff_RendTargView);           
            
            // Covers the whole window, with depth from 0 to 1.
            viewport = new Viewport(0, 0, SWidth, SHeight, 0.0f, 1.0f);
            dvc.Rasterizer.SetViewport(viewport);

            // Wraps the same native device, so Toolkit sprite batches and raw Direct3D calls share
            // resources and bindings.
            graphics = GraphicsDevice.New(dev);

            // Other init
            states = new RenderStates(dev);
            states.Init();
            spriteBatch = new SpriteBatch(graphics, 2048);
            // Needs the viewport and render states created above, so it must come after them.
            distortBatch = new SpriteBatchDistort(graphics, viewport, states, true, "FontTexture.dds", -720.0f);
            distortBatch.Default_Font_Size = 1.0f; 

            // Shader
            waterPS = new FenteviaEffect(dev, "underwaterPS.cso");            
            // Writes into waterPS.vars, so it must follow the effect's creation.
            InitShaderVars();            

            // Render to texture
            renderTarg = new RenderTargetM(dev, SWidth, SHeight);
            
            fentevia = new FenteviaMotion(dev, distortBatch);

            // Load characters
            pos = new Vector2(SWidth / 2 - 20, (SHeight / 2));
            // One slot, filled in Load; Update and Draw index slot 0, so Load must run before Run.
            characters = new FenteviaPlayer[1];                               
        }       

        /// <summary>
        /// Starting shader constants; timer then grows in Draw and all values are uploaded there
        /// through UpdateVars.
        /// </summary>
        private void InitShaderVars()
        {
            waterPS.vars.justDistort   = 0;
            waterPS.vars.timer         = 0.0f;
            waterPS.vars.waterTop      = 0.73f;
            waterPS.vars.padding       = 0.0f;
        }

        public void Load()
        {
            int index = 0;
            // Load background
            backgroundView = Texture.Load(graphics, "background.dds", TextureFlags.ShaderResource, ResourceUsage.Immutable);
            background = new TextureM(backgroundView);

            // Load character specific data
            float scaleforresolution = 0.86f;
            rescale = new Vector2(scaleforresolution, scaleforresolution);
            // Passed by ref, so the uniform 0.86 scale may be changed here before it is used for
            // loading and for the walk step.
            fentevia.Adjust_Scale_For_ScreenResolution(ref rescale, SWidth, SHeight);
                      
            // Load spirits
            fentevia.Load_TXT("FenteviaBreath1", rescale, true, false);           
            {
                // Created at pos and sharing fentevia, whose anim entries are tuned below by the
                // indices GetIndex returns.
                characters[0] = new FenteviaPlayer("CiderSheet", pos, fentevia, distortBatch);
                // Indices are looked up by animation name so the per-animation offset and speed
                // can be set on fentevia.anim.
                index = characters[0].GetIndex("idle");
                fentevia.anim[index].default_offset = new Vector2(0.0f, 6f);
                fentevia.anim[index].default_speed = 0.6f;               

                index = characters[0].GetIndex("blink");
                fentevia.anim[index].default_offset = new Vector2(1f, -4f);
                fentevia.anim[index].default_speed = 0.7f;               

                characters[0].SetAnimation("idle", flip);
            }

            // Show and focus window
            int safetycount = 0;
            // Keeps trying to show and focus the window, leaving once both hold or after 9999
            // tries, so input setup below uses a window that is normally shown.
            while (true)
            {
                if (!renderForm.Visible)
                    renderForm.Show();

                if (!renderForm.Focused)
                    renderForm.Focus();

                if (renderForm.Visible && renderForm.Focused)
                    break;

                safetycount++;
                if (safetycount >= 9999)
                    break;
            }

            // Setup input
            inp = new Input();
            inp.Init(SWidth, SHeight, renderForm.Handle);          
        }

        // Ends the program
        public void Unload()
        {
            // Requires Init and Load to have run, since every field released here is assigned in
            // one of them.
            renderTarg.Dispose();
            backgroundView.Dispose();
            BackBuff_RendTargView.Dispose();          
            waterPS.Dispose();
            distortBatch.Dispose();
            spriteBatch.Dispose();
            graphics.Dispose();
            states.Dispose();
            inp.Shutdown();
            swapChain.Dispose();          
            dev.Dispose();
            dvc.Dispose();
        }

        public void Run()
        {
            // Pumps window messages and calls loopCallback repeatedly, returning once the form
            // closes.
            RenderLoop.Run(renderForm, loopCallback);
        }

        // Constantly called "Game loop"
        protected void loopCallback()
        {
            Update();
            Draw();
        }

        // Movement, collisions, etc 
        protected void Update()
        {
            // Keys are handled only while the window is visible and focused; otherwise the else
            // branch tries to bring it back.
            if (renderForm.Visible && renderForm.Focused)
            {               
                //--- Keyboard -----------------------------------------------

                if (inp.keyboardState.IsPressed(Key.W))
                {                  
                    // W adds 0.1 per frame while held; the check comes before the add, so from
                    // 1.95 the speed reaches about 2.05.
                    if(characters[0].play_speed < 2.0f)
                         characters[0].play_speed += 0.1f;
                }
                if (inp.keyboardState.IsPressed(Key.Q))
                {
                    // Q lowers by 0.1 per frame; from 0.45 it ends near 0.35, the same overshoot
                    // as above.
                    if (characters[0].play_speed > 0.4f)
                        characters[0].play_speed -= 0.1f;
                }

                // Hero movement               
                if (inp.keyboardState.IsPressed(Key.Right))
                {
                    hero_motion = motion.walk;
                    flip = true;
                    // Step is 3.3 * rescale.X * play_speed; with rescale 0.86 and speed 1 that is
                    // about 2.84 pixels per frame. Right wins when both arrows are held.
                    pos.X += 3.3f * rescale.X * characters[0].play_speed;                   
                }
                else
                if (inp.keyboardState.IsPressed(Key.Left))
                {
                    hero_motion = motion.walk;
                    flip = false;
                    pos.X -= 3.3f * rescale.X * characters[0].play_speed;                    
                }
                else          
                    hero_motion = motion.idle;                   

                // Only a change of motion resets the animation, so holding an arrow does not
                // restart the walk cycle each frame.
                if (last_hero_motion != hero_motion)
                {                    
                    switch (hero_motion)
                    {
                        case motion.idle: characters[0].SetAnimation("idle", flip); break;
                        case motion.walk: characters[0].SetAnimation("walk", flip); break;
                    }
                }

                // Blink does not change hero_motion, so the idle/walk switch above does not run
                // again until the motion itself changes.
                if (inp.keyboardState.IsPressed(Key.B))               
                    characters[0].SetAnimation("blink", flip);
                
                // The character's position and facing are copied in before its own Update so it
                // advances with this frame's values.
                characters[0].position = pos;
                characters[0].flip     = flip;
                characters[0].Update();
               
                // Saved for next frame's change check.
                last_hero_motion = hero_motion;

                //--- Update ------------------------------------------------
                inp.Update();               

                // Application.Exit closes the form, which lets the render loop in Run return.
                if (inp.IsEscapePressed())
                    Application.Exit();
            }
            else
            {
                if (!renderForm.Visible)
                    renderForm.Show();

                if (!renderForm.Focused)
                    renderForm.Focus();
            }               
        }

        /// <summary>
        /// Pass one renders into renderTarg; pass two draws that texture to the back buffer with
        /// the water shader.
        /// </summary>
        protected void Draw()
        {
            // pre-comput on rendertarget
            renderTarg.SetTarget(dvc);

           
            // Clears any pixel shader left from the previous frame's second pass, so the scene is
            // drawn undistorted into the render target.
            distortBatch.SetEffect_PS(null);

            // 0. Background
            spriteBatch.Begin(SpriteSortMode.Deferred);
            // Stretched to fill the whole target.
            spriteBatch.Draw(background.ResourceView, new RectangleF(0.0f, 0.0f, SWidth, SHeight), Color.White);
            spriteBatch.End();

            // 1. characters             
            fentevia.batch.Begin(fentevia.tex, states.nonPremultiplied);
            {
                characters[0].Draw(Color.White);                         
                fentevia.batch.DrawStringFast("Use Q, W to change speed and arrows to walk (b to blink).", new Vector2(10.0f, 10.0f), Color.GreenYellow);                          
            }
            fentevia.batch.End();

            // Done pre-compute
            dvc.OutputMerger.SetRenderTargets(BackBuff_RendTargView);                          

            // SpriteBatchDistort draws the scene distorted with the underwater shader
            distortBatch.Begin(renderTarg.Texture, states.nonPremultiplied);
            // Draws the render target texture as one full-screen quad.
            distortBatch.Draw(new Rectangle(0, 0, SWidth, SHeight), Vector2.Zero, Vector2.One, 0, Color.White, SpriteBatchDistort.FlipEffect.None);
            
            // water shader ps
            distortBatch.SetEffect_PS(waterPS.PS);          
            // Advances 0.15 per frame; at a 60 Hz refresh that is 9 units per second.
            waterPS.vars.timer += 0.15f;           
            waterPS.UpdateVars();            

            distortBatch.End();

            // Sync interval 1 waits for a vertical blank, tying the loop's rate to the display
            // refresh.
            swapChain.Present(1, PresentFlags.None);
        }

    }
}
